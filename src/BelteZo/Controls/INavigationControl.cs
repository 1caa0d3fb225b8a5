/*
 * Declares callbacks for a control being entered or exited, each told the animation direction.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;

namespace BelteZo.Controls
{
    internal interface INavigationControl
    {
        void EnteringControl(AnimationDirections direction);
        void EnteredControl(AnimationDirections direction);
        /// <summary>
        /// Only this step returns a value.
        /// </summary>
        bool ExitingControl(AnimationDirections direction);
        void ExitedControl(AnimationDirections direction);
    }
}
