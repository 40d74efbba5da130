using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Agents.Models;
using System;
using System.Collections.ObjectModel;
using System.Reflection.Metadata;
using Avalonia.Media;

namespace Agents;

public partial class AddProduct : Window
{
    /// <summary>
    /// MainWindow's context is shared by every window for the life of the process, so entities it
    /// has loaded stay tracked across windows.
    /// </summary>
    private static User11Context db = MainWindow.db;
    private ObservableCollection<Product> ProductsitemSource = new ObservableCollection<Product>(db.Products.OrderByDescending(it => it.Id));
    private ObservableCollection<Producttype> ProducttypesitemSource = new ObservableCollection<Producttype>(db.Producttypes);
    public AddProduct()
    {
        InitializeComponent(true);
        ListProducts.ItemsSource = ProductsitemSource;
        ListProductType.ItemsSource = ProducttypesitemSource;
    }
    private void Addproduct(object? sender, RoutedEventArgs e)
    {
        try
        {
            // An empty count field makes Parse throw, so the shared catch reports a generic error
            // instead of a field-specific message.
            float? enteredCount = float.Parse(TextNewCount.Text);
            // Convert.ToInt32 rounds to nearest even, e.g. 2.5 becomes 2 and 3.5 becomes 4.
            int? count = Convert.ToInt32(enteredCount);
            decimal? minCost = Convert.ToDecimal(TextNewMincostforagent.Text);
            // The type is looked up by key against the selected ComboBox item, so the query finds
            // it even after a failed save has cleared the shared context. A null selection leaves
            // productType null and shows the "choose a type" message.
            Producttype? productType = db.Producttypes.Where(it => it == ListProductType.SelectedItem).FirstOrDefault();
            if (productType != null)
            {
                // count and minCost are never null by this point, so only the two text checks can
                // fail here.
                if (TextNewTitle.Text != "" && TextNewArticlenumber.Text != "" &&count != null && minCost != null)
                {
                    if (TextNewArticlenumber.Text != "")
                    {
                        if (count != null)
                        {
                            if (minCost != null)
                            {

                            Product product = new Product();
                            product.Title = TextNewTitle.Text;
                            product.Producttypeid = productType.Id;
                            product.Articlenumber = TextNewArticlenumber.Text;                                                 
                            product.Productionpersoncount = count;
                            product.Mincostforagent = (decimal)minCost;
                            db.Products.Add(product);
                            db.SaveChanges();
                            Update();
                            Status.Foreground = Brushes.White;
                            Status.Text = "Продукт добавлен";
                            }
                            else
                            {
                                Status.Foreground = Brushes.Red;
                                Status.Text = "Введите цену";
                            }
                        }
                        else
                        {
                            Status.Foreground = Brushes.Red;
                            Status.Text = "Введите количество";
                        }
                    }
                    else
                    {
                        Status.Foreground = Brushes.Red;
                        Status.Text = "Введите Артикул";
                    }
                }
                else
                {
                    Status.Foreground = Brushes.Red;
                    Status.Text = "Нужно добавить все данные";
                }
            }
            else
            {
                Status.Foreground = Brushes.Red;
                Status.Text = "Выберите тип продукта";
            }
        }
        catch
        {
            db.ChangeTracker.Clear();
            Status.Foreground = Brushes.Red;
            Status.Text = "произошла ошибка";
        }
    }
    private void DeleteProduct(object? sender, RoutedEventArgs e)
    {
        if (ListProducts.SelectedItem != null)
        {
            // The selected row is matched by key to an entity of the shared context, then removed
            // and saved.
            Product product = db.Products.Where(it => it == ListProducts.SelectedItem).FirstOrDefault();
            db.Products.Remove(product);
            db.SaveChanges();
            Update();
            Status.Foreground = Brushes.Green;
            Status.Text = "Продукт удалён";
        }
    }
    private void Update()
    {
        // Update swaps in a fresh collection instead of editing the old one, so the list re-sorts
        // with the newest Id first.
        ProductsitemSource = new ObservableCollection<Product>(db.Products.OrderByDescending(it => it.Id));
        ListProducts.ItemsSource = ProductsitemSource;
    }
    private void Exit(object? sender, RoutedEventArgs e)
    {
        // The main window is opened before this one closes so that at least one window stays open.
        new MainWindow().Show();
        this.Close();
    }
}
