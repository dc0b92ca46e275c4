using System.Windows;
using System.Windows.Controls;

namespace Lornetec.CompareTool.Activation
{
    public partial class ProductKeyControl : UserControl
    {
        public static readonly DependencyProperty IsMaskFullProperty =
            DependencyProperty.Register("IsMaskFull", typeof(bool), typeof(ProductKeyControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ProductKeyProperty =
            DependencyProperty.Register("ProductKey", typeof(string), typeof(ProductKeyControl), new PropertyMetadata(null));

        public bool IsMaskFull
        {
            get { return (bool)GetValue(IsMaskFullProperty); }
            set { SetValue(IsMaskFullProperty, value); }
        }

        public string ProductKey
        {
            get { return (string)GetValue(ProductKeyProperty); }
            set { SetValue(ProductKeyProperty, value); }
        }

        public ProductKeyControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mirrors the text box mask state into IsMaskFull so bindings can react to a complete key.
        /// </summary>
        private void OnMaskedTextChanged(object sender, TextChangedEventArgs e)
        {
            IsMaskFull = ProductKeyTextBox.IsMaskFull;
        }

        /// <summary>
        /// Puts the caret right after the last typed character wherever the user clicks, so input
        /// always continues at the end of the key.
        /// </summary>
        private void ProductMaskedTextBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ProductKeyTextBox.Focus();
            var text = ProductKeyTextBox.Text;
            int altTextIdx = 0;

            // count the number of alpha-numeric symbols to determine the caret index
            for (int i = 0; i < text.Length; i++)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(text[i].ToString(), "[a-zA-Z0-9]"))
                {
                    altTextIdx++;
                }
            }

            // add in the number of dashes (in case mouse clicked on one, caret index will be incorrect otherwise)
            altTextIdx += (altTextIdx / 5);

            ProductKeyTextBox.Select(altTextIdx, 0);

            e.Handled = true; // handle event so that the base MaskTextBox doesn't move the selection
        }
    }
}
