/*
 * Mouse event kinds with explicit values 0 to 5, so renumbering a member changes what each integer
 * means.
 */
namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// Mouse event type.
    /// </summary>
    public enum RmsdkMouseEventType
    {
        MouseMove = 0,
        MouseUp = 1,
        MouseDown = 2,
        MouseClick = 3,
        MouseEnter = 4,
        MouseExit = 5
    }
}
