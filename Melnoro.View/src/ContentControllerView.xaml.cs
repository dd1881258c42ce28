/*
 * Code-behind for a content window that hands its title refresh and help keys to its view models.
 * The constructor sets Language from the current culture. Once content first renders, it creates
 * the dialog helper and refreshes the title, and every later visibility change refreshes the title
 * again. Help keys go to the ContentControllerViewModel for the pane group and to the Config
 * element's ConfigViewModel for the config page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Dialogs;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels;

namespace Melnoro.View
{
	/// <summary>
	/// Логика взаимодействия для ContentControllerView.xaml
	/// </summary>
	public partial class ContentControllerView
    {
        private Helper _helper;

        public ContentControllerView()
        {
            InitializeComponent();
            // WPF bindings format numbers and dates by the element's Language, which is en-US
            // unless set, so this applies the system culture instead.
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

		private void ContentControllerView_OnClosed(object sender, EventArgs e)
        {

	    }

		private void RadTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
	    }

        private void ContentControllerView_OnContentRendered(object sender, EventArgs e)
        {
            // The helper is created on render, not in the constructor, so _helper stays null until
            // the content has rendered.
            _helper = new Helper(this, Messenger.Default);
            _helper.RegisterDialogHandler<WpfDialogView>();
            RefreshTitle();
        }

        /// <summary>
        /// Requires DataContext to be a ContentControllerViewModel; any other value makes the call
        /// throw NullReferenceException.
        /// </summary>
        private void RefreshTitle()
        {
            (DataContext as ContentControllerViewModel).RefreshTitle();
        }

        private void RadPaneGroup_KeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as ContentControllerViewModel).ShowHelp(sender, e);
        }

        /// <summary>
        /// Help for the config page goes to the Config element's own DataContext, not to this
        /// window's view model.
        /// </summary>
        private void ConfigPageView_KeyDown(object sender, KeyEventArgs e)
        {
            (Config.DataContext as ConfigViewModel).ShowHelp(sender, e);
        }

        private void This_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshTitle();
        }
    }
}
