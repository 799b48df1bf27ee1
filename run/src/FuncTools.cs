/*
 * Builds self-recursive delegates without naming them: f receives a delegate standing for the
 * finished function and returns its body, with overloads for zero, one and two arguments.
 */
using System;

namespace run
{
    public static class FuncTools
    {
        public delegate Action Recursive(Recursive rs);

        public static Action YCombinator(Func<Action, Action> f)
        {
            // r(r) sits inside the returned lambda, so self-application happens only when the
            // action runs; evaluated eagerly it would recurse forever during construction.
            Recursive recursive = r => new Action(() => f(r(r))());

            return recursive(recursive);
        }

        public delegate Action<T> Recursive1<T>(Recursive1<T> rs);

        public static Action<T> YCombinator<T>(Func<Action<T>, Action<T>> f)
        {
            Recursive1<T> recursive = r => x => f(r(r))(x);

            return recursive(recursive);
        }

        public delegate Action<T1, T2> Recursive2<T1, T2>(Recursive2<T1, T2> rs);

        public static Action<T1, T2> YCombinator<T1, T2>(Func<Action<T1, T2>, Action<T1, T2>> f)
        {
            Recursive2<T1, T2> recursive = r => (x, y) => f(r(r))(x, y);

            return recursive(recursive);
        }
    }
}
