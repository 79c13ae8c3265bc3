/*
 * Settings tab contract whose only member is a read-write visibility flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennovan.JalsaVel.Pages
{
    public interface ISettingTab
    {
         bool IsVisible{ get; set; }
    }
}
