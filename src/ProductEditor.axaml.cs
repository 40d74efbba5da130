/*
 * Lists the shared context's products, copies the selected one's fields into text boxes, and on
 * Change parses those boxes back into the tracked entity and saves it. On any failure it clears
 * the shared change tracker so half-applied edits are not saved later. Exit returns to a new main
 * window.
 */
using Avalonia.Controls;
using System;
using Agents.Models;
using Avalonia.Interactivity;
using System.Linq;
using Avalonia.Media;
using System.Collections.ObjectModel;

namespace Agents;

public partial class ProductEditor : Window
{
    /// <summary>
    /// MainWindow's context, so every window shares one change tracker; SaveChanges in any window
    /// writes whatever that shared context is tracking.
    /// </summary>
    private static User11Context db = MainWindow.db;
    /// <summary>
    /// A copy of the products taken when the window is constructed.
    /// </summary>
    private ObservableCollection<Product> products = new(db.Products);
    public ProductEditor()
    {
        InitializeComponent();

        ListProducts.ItemsSource = products;
    }

    private void ListProducts_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        Product product = (from it in db.Products where it == ListProducts.SelectedItem select it).First();
        TextNewProductionpersoncount.Text = product.Productionpersoncount.ToString();
        TextNewArticlenumber.Text = product.Articlenumber;
        TextNewMincostforagent.Text = product.Mincostforagent.ToString();
    }

    private void ButtonChange(object? sender, RoutedEventArgs e)
    {
        try
        {
            Product product = (from it in db.Products where it == ListProducts.SelectedItem select it).First();
            // Parsing as float and then rounding accepts "3.7" as 4 and "2.5" as 2.
            product.Productionpersoncount = Convert.ToInt32(float.Parse(TextNewProductionpersoncount.Text!));
            product.Articlenumber = TextNewArticlenumber.Text;
            product.Mincostforagent = decimal.Parse(TextNewMincostforagent.Text!);
            db.SaveChanges();
            Status.Foreground = Brushes.White;
            Status.Text = "Данные продукта изменены";
        }
        catch
        {
            // An earlier assignment may already have changed the entity when a later parse throws.
            // Clearing the tracker drops those changes, and everything else pending in every
            // window, so no later SaveChanges writes them.
            db.ChangeTracker.Clear();
            Status.Foreground = Brushes.Red;
            Status.Text = "Произошла ошибка";
        }
    }

    private void Exit(object? sender, RoutedEventArgs e)
    {
        new MainWindow().Show();
        Close();
    }
}
