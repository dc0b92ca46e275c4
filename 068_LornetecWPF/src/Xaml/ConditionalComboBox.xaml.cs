/*
 * Code-behind for a user control that exposes a list of conditional items and the currently chosen
 * one as dependency properties. XAML inside the control is expected to bind to them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lornetec.WPF.Xaml {
    /// <summary>
    /// Interaction logic for ConditionalComboBox.xaml
    /// </summary>
    public partial class ConditionalComboBox : UserControl {
        // ReSharper disable once InconsistentNaming
        public static readonly DependencyProperty ItemsSourceProperty
            = DependencyProperty.Register( 
                nameof(ItemsSource),
                typeof(IEnumerable<IConditionalItem>),
                typeof(ConditionalComboBox)
            );
        
        // ReSharper disable once InconsistentNaming
        public static readonly DependencyProperty SelectedItemProperty
            = DependencyProperty.Register( 
                nameof(SelectedItem),
                typeof(IConditionalItem),
                typeof(ConditionalComboBox),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                )
            );
        
        /// <summary>
        /// WPF bindings call GetValue and SetValue directly and bypass this wrapper, so any logic
        /// added here would not run for bound values.
        /// </summary>
        public IEnumerable<IConditionalItem> ItemsSource {
            get => (IEnumerable<IConditionalItem>) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        
        /// <summary>
        /// Registered as two-way by default, so a plain binding on SelectedItem writes a choice
        /// made in the control back to its source.
        /// </summary>
        public IConditionalItem SelectedItem {
            get => (IConditionalItem) GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ConditionalComboBox()
        {
            InitializeComponent();
        }
    }
}
