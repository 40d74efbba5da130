/*
 * Shows agents from the shared database context in a list, lets the user search and sort them, and
 * for the selected agent lists the products from its sales with a sales count and a discount. The
 * search and sort handlers rebuild AgentsitemSource and pass through SortAgent, which binds a
 * fresh copy to the list. UnsortedAgents keeps the order that sort index 0 falls back to.
 * Selecting an agent, changing the product sort or pressing update all call UpdateInfoListProduct.
 * The three editor buttons each open another window and close this one.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Agents.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;

namespace Agents;

public partial class MainWindow : Window
{
    /// <summary>
    /// One static context is shared by every window, so entities stay tracked across windows and
    /// searches, and what one window saves shows in the others.
    /// </summary>
    internal static User11Context db = new User11Context();
    /// <summary>
    /// Loaded once when the window is built, ordered by title, from the static context.
    /// </summary>
    ObservableCollection<Agent> AgentsitemSource = new ObservableCollection<Agent>(db.Agents.OrderBy(it => it.Title));
    ObservableCollection<Agent> UnsortedAgents;
    public MainWindow()
    {
        InitializeComponent();
        ListAgents.ItemsSource = AgentsitemSource;

        // Both fields point to the same collection here; the sort cases replace AgentsitemSource
        // with new collections, so UnsortedAgents keeps this order.
        UnsortedAgents = AgentsitemSource;
    }
// Выбор типа сортировки в списки агентов
    private void SortAg(object sender, SelectionChangedEventArgs e)
    {
        SortAgent();
    }
// Событие выбора агента
    private void ListAgents_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateInfoListProduct();
    }

    private void SortListProductAgents_method(object sender, SelectionChangedEventArgs e)
    {
        UpdateInfoListProduct();
    }

// Выбор сортировки для списка агентов
    private void SortAgent()
    {
        // Index 1 sorts by title descending and 2 ascending; any other index, including -1 when
        // nothing is selected, takes the default branch.
        switch(SortListAgents.SelectedIndex)
        {
            case 1:
            AgentsitemSource =  new ObservableCollection<Agent>(AgentsitemSource.OrderByDescending(p => p.Title).ToList());
            break;
            case 2:
            AgentsitemSource =  new ObservableCollection<Agent>(AgentsitemSource.OrderBy(p => p.Title).ToList());
            break;
            default:
            // Index 0 restores UnsortedAgents, the unsorted list saved at startup or by the last
            // search, so it must be reassigned whenever the source list is rebuilt.
            AgentsitemSource = UnsortedAgents;
            break;
        }
        // Binding a copy means the list control never holds the UnsortedAgents collection itself.
        ListAgents.ItemsSource = new ObservableCollection<Agent>(AgentsitemSource);
    }
// Обновление данных списка продуктов
    private void UpdateInfoListProduct()
    {
        // With no agent selected this yields null, and the product list keeps whatever it last
        // showed.
        var agent =  db.Agents.Where(it => it == ListAgents.SelectedItem).FirstOrDefault(); // выбранный агент
        if(agent != null)
        {
            // One DTO is built per sale row of the agent, so a product sold to it twice appears
            // twice; SalesCount counts that product's sale rows across all agents, not quantities,
            // and the discount is derived from the same count.
            var products = db.Productsales.Where(sale => sale.Agentid == agent.Id)
                .Select(sale => new ProductDTO
                {
                    Title = sale.Product.Title,
                    Image = sale.Product.Image,
                    Producttypeid = sale.Product.Producttypeid,
                    Productionpersoncount = sale.Product.Productionpersoncount,
                    Mincostforagent = sale.Product.Mincostforagent,
                    SalesCount = db.Productsales.Where(it => it.Productid == sale.Productid).Count(),
                    ProductDiscount = productDiscount(db.Productsales.Where(it => it.Productid == sale.Productid).Count()),
                    Description = sale.Product.Description,
                    Articlenumber = sale.Product.Articlenumber,
                })
                .ToList();
            // Indices other than 1 and 2 keep the order the query returned.
            switch (SortListProductAgents.SelectedIndex) {
                case 1: 
                products = products.OrderByDescending(p => p.Title).ToList();
                break;
                
                case 2:
                products = products.OrderBy(p => p.Title).ToList();
                break;
            }
            ListProducts.ItemsSource = new ObservableCollection<ProductDTO>(products);
        }
    }
    // Определяем скидку для товара
    private static int productDiscount(int SalesCount)
    {
        // Under 10000 gives 0, 10000 to 49999 gives 5, 50000 to 149999 gives 10, 150000 to 499999
        // gives 20, and 500000 or more gives 25; for example 75000 returns 10.
        int p = 0;
        if (10000 <= SalesCount && SalesCount < 50000) {
            p = 5;
        }
        else if(50000 <= SalesCount && SalesCount < 150000)
        {
            p = 10;
        }
        else if(150000 <= SalesCount && SalesCount < 500000)
        {
            p = 20;
        }
        else if(SalesCount >= 500000)
        {
            p = 25;
        }
        return p;
    }
    // реализация поиска
    private void Button_search(object? sender, RoutedEventArgs e)
    {
        if(search.Text != "")
        {
            // An agent matches only when the text equals one of these seven fields exactly, so
            // partial text finds nothing.
            AgentsitemSource = new ObservableCollection<Agent>(db.Agents.Where(it => it.Title == search.Text || it.Address == search.Text 
            || it.Inn == search.Text || it.Kpp == search.Text || it.Directorname == search.Text 
            || it.Phone == search.Text || it.Email == search.Text));
            if(AgentsitemSource != null)
            {
                ListAgents.ItemsSource = AgentsitemSource;
                // Saving the results as the unsorted list before SortAgent makes sort index 0 show
                // them rather than the startup list.
                UnsortedAgents = AgentsitemSource;
                SortAgent();
            }
            else
            {
                ListAgents.ItemsSource = null;
            }
        }
        else
        {
            // Empty text reloads every agent ordered by title and resets the unsorted list;
            // SortAgent then rebinds the list control.
            AgentsitemSource = new ObservableCollection<Agent>(db.Agents.OrderBy(it => it.Title));
            UnsortedAgents = AgentsitemSource;
            SortAgent();
        }
         
    }
    // обновление списка продуктов агента
    private void ButtonUpdate(object sender, RoutedEventArgs e)
    {
        UpdateInfoListProduct();
    }
    // Кнопка добавления агента или обновления её
    private void ButtonAgentEidtor(object? sender, RoutedEventArgs e)
    {
        // The opened window gets no reference to this one; the agent lists built here are dropped
        // when it closes, while the static context remains.
        AgentEidtor agentEidtor = new AgentEidtor();
        agentEidtor.Show();
        this.Close();
    }
    // Кнопка внесения и обновления продуктов
    private void ButtonProductEidtor(object? sender, RoutedEventArgs e)
    {
        ProductEditor productEditor = new ProductEditor();
        productEditor.Show();
        this.Close();
    }
    // добавление и удалениее запис вида Product <-> Agent
    private void ButtonAddProduct(object? sender, RoutedEventArgs e)
    {
        AddProduct addProduct = new AddProduct();
        addProduct.Show();
        this.Close();
    }
}
