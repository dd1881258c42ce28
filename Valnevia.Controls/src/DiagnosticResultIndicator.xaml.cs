/*
 * A content control with a boolean HaveProblems dependency property that keyboard focus skips.
 */
namespace Valnevia.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class DiagnosticResultIndicator : ContentControl
    {
        /// <summary>
        /// Defaults to false, so no problems are reported until the value is set or bound.
        /// </summary>
        public static readonly DependencyProperty HaveProblemsProperty =
            DependencyProperty.Register("HaveProblems", typeof(bool), typeof(DiagnosticResultIndicator), new PropertyMetadata(false));

        public DiagnosticResultIndicator()
        {
            this.InitializeComponent();

            // Set after InitializeComponent so these override any markup values and keep the
            // control out of tab order and focus.
            this.IsTabStop = false;
            this.Focusable = false;
        }

        public bool HaveProblems
        {
            get { return (bool)this.GetValue(DiagnosticResultIndicator.HaveProblemsProperty); }
            set { this.SetValue(DiagnosticResultIndicator.HaveProblemsProperty, value); }
        }
    }
}
