/*
 * A ribbon button with a drop-down list of arbitrary items, built through Create and filled by
 * chained AddDropItem calls.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Melnoro.ViewModel.Main.Ribbon
{
    public class SplitButtonViewModel : ButtonViewModel
    {
        private readonly List<object> _dropDownItems;

        public SplitButtonViewModel()
        {
            _dropDownItems = new List<object>();
        }

        /// <summary>
        /// Each image falls back to the other when empty. For example, a null small image with a
        /// large image set gives both slots the large image; if both are empty, both stay empty or
        /// null.
        /// </summary>
        public static SplitButtonViewModel Create(string text, ICommand command, string smallImage = null, string largeImage = null, ButtonSize size = ButtonSize.Medium)
        {
            return new SplitButtonViewModel
                {
                    Text = text,
                    Command = command,
                    SmallImage = string.IsNullOrEmpty(smallImage) ? largeImage : smallImage,
                    LargeImage = string.IsNullOrEmpty(largeImage) ? smallImage : largeImage,
                    Size = size
                };
        }

        public void ClearDropItems()
        {
            _dropDownItems.Clear();

            RaisePropertyChanged(() => DropDownItems);
        }

        /// <summary>
        /// Returns this instance so calls can be chained. Duplicates are kept, and each call raises
        /// DropDownItems.
        /// </summary>
        public SplitButtonViewModel AddDropItem(object item)
        {
            _dropDownItems.Add(item);

            RaisePropertyChanged(() => DropDownItems);

            return this;
        }

        /// <summary>
        /// Exposes the backing list itself, so later additions show through a reference taken
        /// earlier.
        /// </summary>
        public IEnumerable<object> DropDownItems
        {
            get { return _dropDownItems; }
        }
    }
}
