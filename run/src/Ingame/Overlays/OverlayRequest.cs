/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace run.Ingame.Overlays
{
	public delegate void OverlayRequest();
}
