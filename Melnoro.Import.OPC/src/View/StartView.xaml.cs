/*
 * Start window that closes itself once the control raising its visibility change becomes
 * collapsed; any error while checking or closing is logged, not thrown.
 */
using System;
using System.Windows;
using NLog;
using System.Windows.Controls;

namespace Melnoro.Import.OPC.View
{
   /// <summary>
   /// Логика взаимодействия для StartView.xaml
   /// </summary>
   public partial class StartView : Window
   {
      public StartView()
      {
         InitializeComponent();
      }

      private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         var ctrl = sender as UserControl;

         try
         {
            if (ctrl.Visibility == Visibility.Collapsed)
            {
               Close();
            }
         }
         catch (Exception ex)
         {
            LogManager.GetCurrentClassLogger().Error(ex);
         }
      }
   }
}
