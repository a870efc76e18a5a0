/*
 * Lets code set a window caption, tab text and tab image.
 */
using System.Drawing;

namespace VentityGlobals
{
    public interface IWinStyleProxy
    {
        void SetCaption(string text);
        void SetTabText(string text);
        void SetTabImage(Image image);
    }
}
