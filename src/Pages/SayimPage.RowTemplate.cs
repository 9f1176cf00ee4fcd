/*
 * Builds, in code, the visual tree for one row of the counting list. The row is a seven-column
 * Grid: the first six columns are labels bound to fields of the row's data item, and the last
 * column holds a Detay button and a Sil button. LoadDataTemplate creates fresh controls on each
 * call and returns the root Grid as an object, so each caller receives its own row with its own
 * handler subscriptions. Every binding uses a relative path, so it resolves against whatever
 * BindingContext the returned Grid is given.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MideTra.Pages
{
    public partial class SayimPage : TabbedPage
    {
        // --- DATA TEMPLATE TANIMI BAÞLANGIÇ ---

        object LoadDataTemplate()
        {
            // The fixed column widths total 900 units. With six 1-unit gaps from ColumnSpacing and
            // 1-unit padding on each side, a row requests 908 units, and long text stays inside
            // its column instead of widening it.
            var parent = new Grid();
            parent.SetValue(Microsoft.Maui.Controls.Grid.ColumnDefinitionsProperty, new Microsoft.Maui.Controls.ColumnDefinitionCollection
            {
                new Microsoft.Maui.Controls.ColumnDefinition(new GridLength(100)),
                new Microsoft.Maui.Controls.ColumnDefinition(new GridLength(200)),
                new Microsoft.Maui.Controls.ColumnDefinition(new GridLength(100)),
                new Microsoft.Maui.Controls.ColumnDefinition(new GridLength(100)),
                new Microsoft.Maui.Controls.ColumnDefinition(new GridLength(100)),
                new Microsoft.Maui.Controls.ColumnDefinition(new GridLength(100)),
                new Microsoft.Maui.Controls.ColumnDefinition(new GridLength(200)),
            });

            parent.SetValue(Microsoft.Maui.Controls.Layout.PaddingProperty, new Thickness(1));
            parent.SetValue(Microsoft.Maui.Controls.Grid.ColumnSpacingProperty, 1.0);

            // Each label chooses its slot through Grid.ColumnProperty, so these indices must stay
            // in step with the seven ColumnDefinitions above if columns are added or reordered.
            var label1 = new Microsoft.Maui.Controls.Label();
            label1.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("STOKKODU"));
            label1.SetValue(Microsoft.Maui.Controls.Grid.ColumnProperty, 0);
            label1.SetValue(Microsoft.Maui.Controls.Label.FontAttributesProperty, Microsoft.Maui.Controls.FontAttributes.Bold);
            label1.SetValue(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Blue);
            parent.Children.Add(label1);

            var label2 = new Microsoft.Maui.Controls.Label();
            label2.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("STOKADI"));
            label2.SetValue(Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
            label2.SetValue(Microsoft.Maui.Controls.Label.FontAttributesProperty, Microsoft.Maui.Controls.FontAttributes.Bold);
            label2.SetValue(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Orange);
            parent.Children.Add(label2);

            var label3 = new Microsoft.Maui.Controls.Label();
            label3.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("MIKTAR"));
            label3.SetValue(Microsoft.Maui.Controls.Grid.ColumnProperty, 2);
            label3.SetValue(Microsoft.Maui.Controls.Label.FontAttributesProperty, Microsoft.Maui.Controls.FontAttributes.Bold);
            label3.SetValue(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Green);
            label3.SetValue(Microsoft.Maui.Controls.Label.HorizontalTextAlignmentProperty, Microsoft.Maui.TextAlignment.Center);
            parent.Children.Add(label3);

            var label4 = new Microsoft.Maui.Controls.Label();
            label4.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("BIRIMKODU"));
            label4.SetValue(Microsoft.Maui.Controls.Grid.ColumnProperty, 3);
            label4.SetValue(Microsoft.Maui.Controls.Label.HorizontalTextAlignmentProperty, Microsoft.Maui.TextAlignment.Center);
            parent.Children.Add(label4);

            var label5 = new Microsoft.Maui.Controls.Label();
            // FIYAT uses the N2 format, so 1234.5 becomes 1,234.50 under an English culture; the
            // group and decimal separators follow the current culture. The label is centred in its
            // column and sizes to its text, so End alignment acts only within that width.
            label5.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("FIYAT", stringFormat: "{0:N2}"));
            label5.SetValue(Microsoft.Maui.Controls.Grid.ColumnProperty, 4);
            label5.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.Center);
            label5.SetValue(Microsoft.Maui.Controls.Label.FontAttributesProperty, Microsoft.Maui.Controls.FontAttributes.Bold);
            label5.SetValue(Microsoft.Maui.Controls.Label.HorizontalTextAlignmentProperty, Microsoft.Maui.TextAlignment.End);
            parent.Children.Add(label5);

            var label6 = new Microsoft.Maui.Controls.Label();
            label6.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("ADRESKODU"));
            label6.SetValue(Microsoft.Maui.Controls.Grid.ColumnProperty, 5);
            label6.SetValue(Microsoft.Maui.Controls.Label.HorizontalTextAlignmentProperty, Microsoft.Maui.TextAlignment.Center);
            parent.Children.Add(label6);

            // Column 6 holds a nested Grid so the button row can be placed on its own, starting at
            // the left edge of the 200-unit column.
            var parent1 = new Microsoft.Maui.Controls.Grid();
            parent1.SetValue(Microsoft.Maui.Controls.Grid.ColumnProperty, 6);
            parent1.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.Start);
            parent1.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.StartAndExpand);

            // Two 80-unit buttons plus 5 units of spacing need 165 units, which fits the 200-unit
            // column that holds them.
            var buttonStack = new Microsoft.Maui.Controls.StackLayout();
            buttonStack.SetValue(Microsoft.Maui.Controls.StackLayout.OrientationProperty, Microsoft.Maui.Controls.StackOrientation.Horizontal);
            buttonStack.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.End);
            buttonStack.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.Center);
            buttonStack.SetValue(Microsoft.Maui.Controls.StackBase.SpacingProperty, 5.0);

            var detayButton = new Microsoft.Maui.Controls.Button();
            detayButton.SetValue(Microsoft.Maui.Controls.Button.TextProperty, "Detay");
            // A handler is attached to each created button, so every row built here adds its own
            // subscription to the page's method.
            detayButton.Clicked += OnDetayClicked;
            // Binding "." passes the whole row item rather than one field, so a handler can tell
            // which row was tapped from the sender's CommandParameter. No Command is set, so the
            // parameter is only carried and nothing is executed through it.
            detayButton.SetBinding(Microsoft.Maui.Controls.Button.CommandParameterProperty, new Microsoft.Maui.Controls.Binding("."));
            detayButton.SetValue(Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, 80.0);
            detayButton.SetValue(Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 40.0);
            buttonStack.Children.Add(detayButton);

            var silButton = new Microsoft.Maui.Controls.Button();
            silButton.SetValue(Microsoft.Maui.Controls.Button.TextProperty, "Sil");
            silButton.Clicked += OnSilClicked;
            // This is the same whole-item parameter as Detay, so both buttons in a row refer to
            // the same data item.
            silButton.SetBinding(Microsoft.Maui.Controls.Button.CommandParameterProperty, new Microsoft.Maui.Controls.Binding("."));
            silButton.SetValue(Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, 80.0);
            silButton.SetValue(Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 40.0);
            buttonStack.Children.Add(silButton);

            parent1.Children.Add(buttonStack);

            // The nested button Grid is added after the labels; the column assignments keep it
            // from overlapping them.
            parent.Children.Add(parent1);

            // The root Grid is returned typed as object, so a caller that needs View or Grid
            // members must cast it.
            return parent;
        }

        // --- DATA TEMPLATE TANIMI SONU ---
    }
}
