/*
 * Supplies a host window's size by reading Height and Width from _dialogConfig.WindowSize; Resize
 * raises change notifications so bound views read both values again.
 */
using System.Windows;
using GalaSoft.MvvmLight;

namespace Dialogs
{
    internal class HostWindowViewModel : HostViewModel
    {
        public double Height
        {
            get
            {
                return _dialogConfig.WindowSize.Height;
            }
            set
            {
            }
        }

        public double Width
        {
            get
            {
                return _dialogConfig.WindowSize.Width;
            }
            set
            {
            }
        }

        /// <summary>
        /// Call after WindowSize changes, since the getters keep no copy of the size.
        /// </summary>
        public void Resize()
        {
            RaisePropertyChanged("Height");
            RaisePropertyChanged("Width");
        }
    }
}
