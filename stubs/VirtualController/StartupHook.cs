// Stand-in for a physical gamepad on machines that have none (e.g. under Xvfb).
// A .NET startup hook (DOTNET_STARTUP_HOOKS=<path>/VirtualController.dll): once the
// libSDL2 that MonoGame loaded has its game controller subsystem up, it attaches one
// SDL virtual game controller, so MonoGame reports pad One connected. Its buttons stay
// released; input still comes from the keyboard. The game never references this.
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe class StartupHook
{
    const string Sdl = "libSDL2-2.0.so.0";
    const int RTLD_NOW = 2, RTLD_NOLOAD = 4;
    const uint SDL_INIT_JOYSTICK = 0x200, SDL_INIT_GAMECONTROLLER = 0x2000;
    const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;
    static int started;

    [DllImport("libc.so.6")]
    static extern nint dlopen(string file, int mode);

    public static void Initialize()
    {
        if (Interlocked.Exchange(ref started, 1) == 1) return;
        new Thread(Attach) { IsBackground = true, Name = "VirtualController" }.Start();
    }

    static void Attach()
    {
        // Only use the library once MonoGame has loaded it, and never initialise SDL here.
        nint lib;
        while ((lib = dlopen(Sdl, RTLD_NOW | RTLD_NOLOAD)) == 0) Thread.Sleep(50);
        var wasInit = (delegate* unmanaged<uint, uint>)NativeLibrary.GetExport(lib, "SDL_WasInit");
        var attach = (delegate* unmanaged<int, int, int, int, int>)NativeLibrary.GetExport(lib, "SDL_JoystickAttachVirtual");
        const uint wanted = SDL_INIT_JOYSTICK | SDL_INIT_GAMECONTROLLER;
        while ((wasInit(wanted) & wanted) != wanted) Thread.Sleep(50);
        // 6 axes, 15 buttons, 0 hats: the full SDL game controller layout.
        attach(SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, 15, 0);
    }
}
