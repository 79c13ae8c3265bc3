/*
 * Setting that reports whether it needs CSS and can build a CSS string.
 */
namespace Fennovan.JalsaVel.Settings
{
    public interface ICssSetting
    {
        bool IsCssStringNeeded { get; }
        string CreateCssString();
    }
}
