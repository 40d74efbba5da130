/*
 * Headless UI tests that open the application's real windows, drive them through named controls
 * and button captions, and check both the lists on screen and the rows in PostgreSQL read through
 * User11Context. Helpers create agents and products with Guid-based titles, plus their sales, so
 * each test works on rows of its own. A class handler records every opened window in Opened, so a
 * test reaches a window that a button press opened by taking the last entry. Tests run one at a
 * time because they share that list and one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Models;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Microsoft.EntityFrameworkCore;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Agents.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agents.Tests;

/// <summary>
/// Builds the real App on the headless platform, so windows open and raise their events without a
/// screen.
/// </summary>
public class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// The real windows of the real App against the database user11 that db/setup.sh loads; each test
/// adds the rows it changes, so the sample rows stay as db/schema.sql has them.
/// </summary>
public class WindowTests
{
    /// <summary>
    /// Every window opened during the run, in opening order; it is never cleared, so tests read
    /// only its last entry, right after the action that opens a window.
    /// </summary>
    static readonly List<Window> Opened = new();

    /// <summary>
    /// The class handler fires for every Window instance, including windows the application creates
    /// inside its own button handlers, which the tests hold no other reference to.
    /// </summary>
    static WindowTests() => Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => Opened.Add(window));

    /// <summary>
    /// Showing the window raises WindowOpenedEvent, so the window also lands in Opened.
    /// </summary>
    static T Open<T>() where T : Window, new()
    {
        var window = new T();
        window.Show();
        return window;
    }

    /// <summary>
    /// The null-forgiving operator means a mistyped control name surfaces as a
    /// NullReferenceException at first use, not here.
    /// </summary>
    static T Get<T>(Window window, string name) where T : Control => window.FindControl<T>(name)!;

    /// <summary>
    /// Raises ClickEvent directly on the first Button in the logical tree whose Content equals the
    /// caption; First throws when no button matches.
    /// </summary>
    static void Press(Window window, string content) =>
        window.GetLogicalDescendants().OfType<Button>().First(b => (string?)b.Content == content)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// Status is the TextBlock in which each window reports the outcome of a save or a validation
    /// check.
    /// </summary>
    static string? Status(Window window) => Get<TextBlock>(window, "Status").Text;

    /// <summary>
    /// Single fails the test when the list holds no matching item or several, for example when a
    /// row created by the test was not loaded.
    /// </summary>
    static void Pick<T>(SelectingItemsControl list, Func<T, bool> which) =>
        list.SelectedItem = list.Items.Cast<T>().Single(which);

    /// <summary>
    /// The Guid-based title and the 10-character INN cut from a Guid's hex digits keep rows from
    /// separate runs apart; priority 7 is what the agent editor test expects to see loaded.
    /// </summary>
    static Agent NewAgent()
    {
        using var db = new User11Context();
        var agent = new Agent { Title = "Агент " + Guid.NewGuid(), Inn = Guid.NewGuid().ToString("N")[..10], Priority = 7 };
        db.Agents.Add(agent);
        // After SaveChanges, EF Core has filled agent.Id with the key the database generated,
        // which callers use to pick the agent.
        db.SaveChanges();
        return agent;
    }

    static Product NewProduct(params Agent[] soldTo)
    {
        using var db = new User11Context();
        // Type id 1, count 2 and cost 100.50 are what the product editor test expects to see after
        // picking this product.
        var product = new Product
        {
            Title = "Товар " + Guid.NewGuid(), Articlenumber = "A-" + Guid.NewGuid().ToString("N")[..6],
            Producttypeid = 1, Productionpersoncount = 2, Mincostforagent = 100.50m,
        };
        db.Products.Add(product);
        // The first save must come before the sales are built, because each Productsale needs the
        // product.Id the database assigns; with no agents passed, no sales are added.
        db.SaveChanges();
        db.Productsales.AddRange(soldTo.Select(agent => new Productsale { Agentid = agent.Id, Productid = product.Id }));
        db.SaveChanges();
        return product;
    }

    /// <summary>
    /// Agent titles in display order, which the sort and search tests compare.
    /// </summary>
    static List<string> Titles(ListBox list) => list.Items.Cast<Agent>().Select(a => a.Title).ToList();

    /// <summary>
    /// Checks the initial title order against the database and the three sort choices against that
    /// order.
    /// </summary>
    [AvaloniaFact]
    public void MainWindowListsAgentsByTitleAndSortsThem()
    {
        using var db = new User11Context();
        var main = Open<MainWindow>();
        var list = Get<ListBox>(main, "ListAgents");
        var sort = Get<ComboBox>(main, "SortListAgents");
        var start = Titles(list);
        // The expected list is ordered by the database query, so the initial list has to show
        // titles ascending; the named agent is a sample row from db/schema.sql.
        Assert.Equal(db.Agents.OrderBy(a => a.Title).Select(a => a.Title), start);
        Assert.Contains("ООО «Вектор»", start);

        // Index 1 reverses the title order, index 2 sorts it ascending, and going back to index 0
        // must restore the order from the start.
        sort.SelectedIndex = 1;
        Assert.Equal(start.OrderByDescending(t => t), Titles(list));
        sort.SelectedIndex = 2;
        Assert.Equal(start.OrderBy(t => t), Titles(list));
        sort.SelectedIndex = 0;
        Assert.Equal(start, Titles(list));
    }

    /// <summary>
    /// Search matches whole field values only, and empty text restores the full list in the sort
    /// currently chosen.
    /// </summary>
    [AvaloniaFact]
    public void SearchFindsOnlyExactFieldValuesAndEmptyTextListsAllAgainInTheChosenSort()
    {
        var main = Open<MainWindow>();
        var list = Get<ListBox>(main, "ListAgents");
        var search = Get<TextBox>(main, "search");
        var all = Titles(list);

        // A full field value finds only the sample agent holding it, whether the value is this one
        // or that agent's email, while a prefix of the same value finds nothing.
        search.Text = "7802345678";
        Press(main, "Найти");
        Assert.Equal(["АО «Гранит»"], Titles(list));
        search.Text = "office@granit.example";
        Press(main, "Найти");
        Assert.Equal(["АО «Гранит»"], Titles(list));
        search.Text = "780234";
        Press(main, "Найти");
        Assert.Empty(list.Items);

        // With descending sort chosen, an empty search lists every agent again, ordered by that
        // sort rather than in the initial order.
        Get<ComboBox>(main, "SortListAgents").SelectedIndex = 1;
        search.Text = "";
        Press(main, "Найти");
        Assert.Equal(all.OrderByDescending(t => t), Titles(list));
    }

    /// <summary>
    /// Picking an agent lists its products with sale counts, and the product sort and refresh
    /// button act on that list.
    /// </summary>
    [AvaloniaFact]
    public void PickedAgentShowsItsProductsWithSalesSortedByTitleAndRefreshes()
    {
        var agent = NewAgent();
        var first = NewProduct(agent);
        // The second product is also sold to another new agent, so its SalesCount is 2: the count
        // covers every agent's sales, not only the picked agent's.
        var second = NewProduct(agent, NewAgent());
        var main = Open<MainWindow>();
        var products = Get<ListBox>(main, "ListProducts");
        var sort = Get<ComboBox>(main, "SortListProductAgents");
        Pick<Agent>(Get<ListBox>(main, "ListAgents"), a => a.Id == agent.Id);

        var shown = products.Items.Cast<ProductDTO>().ToList();
        // Both sides are ordered before comparing, so only membership is checked before a sort
        // index is set.
        Assert.Equal(new[] { first.Title, second.Title }.Order(), shown.Select(p => p.Title).Order());
        Assert.Equal(2, shown.Single(p => p.Title == second.Title).SalesCount);
        Assert.Equal(0, shown.Single(p => p.Title == second.Title).ProductDiscount);
        sort.SelectedIndex = 1;
        Assert.Equal(shown.Select(p => p.Title).OrderByDescending(t => t), products.Items.Cast<ProductDTO>().Select(p => p.Title));

        // A product added after the list loaded appears only after the refresh button is pressed,
        // and the refreshed list keeps the descending sort chosen before.
        var third = NewProduct(agent);
        Press(main, "Обновить продукт");
        Assert.Equal(new[] { first.Title, second.Title, third.Title }.OrderByDescending(t => t),
            products.Items.Cast<ProductDTO>().Select(p => p.Title));
    }

    /// <summary>
    /// Places two products just below and exactly at ten thousand total sales to find where the
    /// discount starts.
    /// </summary>
    [AvaloniaFact]
    public void DiscountStartsAtTenThousandSales()
    {
        var (buyer, bulk) = (NewAgent(), NewAgent());
        // The buyer holds one sale of each product, so both products appear once the buyer is
        // picked.
        var (below, at) = (NewProduct(buyer), NewProduct(buyer));
        // generate_series adds 9998 sales of below and 9999 of at to the bulk agent, so the totals
        // are 9998+1 = 9999 and 9999+1 = 10000; ExecuteSql sends the interpolated ids as
        // parameters.
        using (var db = new User11Context())
            db.Database.ExecuteSql($@"INSERT INTO productsale (agentid, productid)
                SELECT {bulk.Id}, p.id FROM (VALUES ({below.Id}, 9998), ({at.Id}, 9999)) AS p (id, n), generate_series(1, p.n)");
        var main = Open<MainWindow>();
        Pick<Agent>(Get<ListBox>(main, "ListAgents"), a => a.Id == buyer.Id);

        var shown = Get<ListBox>(main, "ListProducts").Items.Cast<ProductDTO>().ToDictionary(p => p.Title);
        // 9999 sales give no discount while 10000 give 5, so the step sits at exactly ten thousand
        // sales.
        Assert.Equal((9999, 0), (shown[below.Title].SalesCount, shown[below.Title].ProductDiscount));
        Assert.Equal((10000, 5), (shown[at.Title].SalesCount, shown[at.Title].ProductDiscount));
    }

    /// <summary>
    /// The agent editor loads the picked agent, writes each edited column, and a main window opened
    /// afterwards shows the change.
    /// </summary>
    [AvaloniaFact]
    public void AgentEditorFillsFieldsSavesThemAndMainWindowShowsTheChange()
    {
        var agent = NewAgent();
        Press(Open<MainWindow>(), "Изменить агентов");
        // The editor was opened by the main window's button, so the newest entry of Opened is
        // taken.
        var editor = Assert.IsType<AgentEidtor>(Opened.Last());
        Pick<Agent>(Get<ComboBox>(editor, "ListAgents"), a => a.Id == agent.Id);
        // Picking the agent fills the editor's fields, as the priority 7 and the INN set by
        // NewAgent show.
        Assert.Equal(7, Get<NumericUpDown>(editor, "TextNewPriority").Value);
        Assert.Equal(agent.Inn, Get<TextBox>(editor, "TextNewInn").Text);

        Get<NumericUpDown>(editor, "TextNewPriority").Value = 12;
        Get<TextBox>(editor, "TextNewInn").Text = "1234567890";
        Get<TextBox>(editor, "TextNewKPP").Text = "123401001";
        Get<TextBox>(editor, "TextNewAddress").Text = "Казань, ул. Баумана, 3";
        Get<TextBox>(editor, "TextNewDirectorname").Text = "Петров Иван";
        Get<TextBox>(editor, "TextNewEmail").Text = "petrov@mail.example";
        Press(editor, "Изменить данные");
        Assert.Equal("Данные пользователя изменены", Status(editor));
        // A fresh context reads the row back, so the check covers what reached the database and
        // not the objects the editor holds.
        using (var db = new User11Context())
        {
            var saved = db.Agents.Single(a => a.Id == agent.Id);
            Assert.Equal((12, "1234567890", "123401001", "Казань, ул. Баумана, 3", "Петров Иван", "petrov@mail.example"),
                (saved.Priority, saved.Inn, saved.Kpp, saved.Address, saved.Directorname, saved.Email));
        }

        // Going back opens a main window, which must list the new INN and so loads agents from the
        // database again.
        Press(editor, "Назад");
        var main = Assert.IsType<MainWindow>(Opened.Last());
        Assert.Equal("1234567890", Get<ListBox>(main, "ListAgents").Items.Cast<Agent>().Single(a => a.Id == agent.Id).Inn);
    }

    [AvaloniaFact]
    public void AgentEditorWithEmptyPriorityReportsAnErrorAndSavesNothing()
    {
        // A changed INN is typed alongside the empty priority; finding the old INN in the database
        // afterwards shows that no part of the edit was written.
        var agent = NewAgent();
        var editor = Open<AgentEidtor>();
        Pick<Agent>(Get<ComboBox>(editor, "ListAgents"), a => a.Id == agent.Id);
        Get<NumericUpDown>(editor, "TextNewPriority").Value = null;
        Get<TextBox>(editor, "TextNewInn").Text = "0000000000";
        Press(editor, "Изменить данные");
        Assert.Equal("Произошла ошибка", Status(editor));
        using var db = new User11Context();
        Assert.Equal(agent.Inn, db.Agents.Single(a => a.Id == agent.Id).Inn);
    }

    /// <summary>
    /// Adds a product, first with a price expected to fail, then deletes it and checks that its
    /// sales go with it.
    /// </summary>
    [AvaloniaFact]
    public void AddProductSavesItAndDeleteRemovesTheSelectedOneWithItsSales()
    {
        Press(Open<MainWindow>(), "Добавление и удаление продукта");
        var window = Assert.IsType<AddProduct>(Opened.Last());
        var title = "Шпатель " + Guid.NewGuid();
        Get<TextBox>(window, "TextNewTitle").Text = title;
        Get<TextBox>(window, "TextNewArticlenumber").Text = "SP-500";
        // With this price, adding is expected to report an error; the second attempt uses a small
        // price and succeeds.
        Get<NumericUpDown>(window, "TextNewMincostforagent").Value = 100000000m;
        Get<NumericUpDown>(window, "TextNewCount").Value = 3;
        Pick<Producttype>(Get<ComboBox>(window, "ListProductType"), t => t.Title == "Отделочные материалы");
        Press(window, "Добавить");
        Assert.Equal("произошла ошибка", Status(window));
        Get<NumericUpDown>(window, "TextNewMincostforagent").Value = 99.90m;
        Press(window, "Добавить");
        Assert.Equal("Продукт добавлен", Status(window));
        var list = Get<ListBox>(window, "ListProducts");
        // The product just added is expected at the top of the window's list.
        var added = list.Items.Cast<Product>().First();
        Assert.Equal(title, added.Title);
        using (var db = new User11Context())
        {
            var saved = db.Products.Single(p => p.Title == title);
            var type = db.Producttypes.Single(t => t.Title == "Отделочные материалы");
            Assert.Equal(("SP-500", 99.90m, 3, type.Id), (saved.Articlenumber, saved.Mincostforagent, saved.Productionpersoncount, saved.Producttypeid));
            // Gives the product a sale, so the delete below is checked to remove sales rows as
            // well.
            db.Productsales.Add(new Productsale { Agentid = NewAgent().Id, Productid = saved.Id });
            db.SaveChanges();
        }

        // Selecting the list item chooses which product the delete button removes.
        list.SelectedItem = added;
        Press(window, "Удалить");
        Assert.Equal("Продукт удалён", Status(window));
        Assert.DoesNotContain(list.Items.Cast<Product>(), p => p.Title == title);
        using (var db = new User11Context())
        {
            Assert.False(db.Products.Any(p => p.Title == title));
            Assert.False(db.Productsales.Any(s => s.Productid == added.Id));
        }
    }

    /// <summary>
    /// Each missing input gets its own status message, and no attempt adds a row.
    /// </summary>
    [AvaloniaFact]
    public void AddProductNamesWhatIsMissingAndAddsNothing()
    {
        var window = Open<AddProduct>();
        using var db = new User11Context();
        var count = db.Products.Count();
        // Fill resets every input to valid values, so each case below blanks only one field and
        // checks that field's message.
        void Fill()
        {
            Get<TextBox>(window, "TextNewTitle").Text = "Валик";
            Get<TextBox>(window, "TextNewArticlenumber").Text = "VL-1";
            Get<NumericUpDown>(window, "TextNewMincostforagent").Value = 10;
            Get<NumericUpDown>(window, "TextNewCount").Value = 1;
            Get<ComboBox>(window, "ListProductType").SelectedIndex = 0;
        }

        Fill();
        Get<TextBox>(window, "TextNewTitle").Text = "";
        Press(window, "Добавить");
        Assert.Equal("Нужно добавить все данные", Status(window));
        Fill();
        // A cleared product type gets a message of its own, while an empty count only gets the
        // general error.
        Get<ComboBox>(window, "ListProductType").SelectedItem = null;
        Press(window, "Добавить");
        Assert.Equal("Выберите тип продукта", Status(window));
        Fill();
        Get<NumericUpDown>(window, "TextNewCount").Value = null;
        Press(window, "Добавить");
        Assert.Equal("произошла ошибка", Status(window));
        // Count re-queries the database, so an unchanged total shows that none of the three
        // attempts inserted a product.
        Assert.Equal(count, db.Products.Count());
    }

    /// <summary>
    /// The product editor loads the picked product, saves edited fields, rejects an empty price,
    /// and the add/delete window shows the saved change.
    /// </summary>
    [AvaloniaFact]
    public void ProductEditorFillsFieldsSavesThemAndAddProductShowsTheChange()
    {
        // A product without sales, whose count 2, article number and cost 100.50 from NewProduct
        // must appear in the editor once picked.
        var product = NewProduct();
        Open<AddProduct>();
        Press(Open<MainWindow>(), "Редактированть данные продуктов");
        var editor = Assert.IsType<ProductEditor>(Opened.Last());
        Pick<Product>(Get<ComboBox>(editor, "ListProducts"), p => p.Id == product.Id);
        var (count, article, price) = (Get<NumericUpDown>(editor, "TextNewProductionpersoncount"),
            Get<TextBox>(editor, "TextNewArticlenumber"), Get<NumericUpDown>(editor, "TextNewMincostforagent"));
        Assert.Equal((2m, product.Articlenumber, 100.50m), (count.Value, article.Text, price.Value));

        // Only the count and the article number change, so the stored cost must still be 100.50.
        count.Value = 8;
        article.Text = "NEW-" + product.Id;
        Press(editor, "Изменить данные");
        Assert.Equal("Данные продукта изменены", Status(editor));
        using (var db = new User11Context())
        {
            var saved = db.Products.Single(p => p.Id == product.Id);
            Assert.Equal((8, "NEW-" + product.Id, 100.50m), (saved.Productionpersoncount, saved.Articlenumber, saved.Mincostforagent));
        }
        // A valid price is saved first; the empty price that follows must report an error and
        // leave 120.25 stored.
        price.Value = 120.25m;
        Press(editor, "Изменить данные");
        price.Value = null;
        Press(editor, "Изменить данные");
        Assert.Equal("Произошла ошибка", Status(editor));
        using (var db = new User11Context())
            Assert.Equal(120.25m, db.Products.Single(p => p.Id == product.Id).Mincostforagent);

        // A newly opened add/delete window must list the edited article number, so it reads
        // products from the database when opened.
        var list = Get<ListBox>(Open<AddProduct>(), "ListProducts");
        Assert.Equal("NEW-" + product.Id, list.Items.Cast<Product>().Single(p => p.Id == product.Id).Articlenumber);
    }

    /// <summary>
    /// The back button of each editor opens a visible main window and hides the editor.
    /// </summary>
    [AvaloniaFact]
    public void EachEditorsBackButtonOpensTheMainWindow()
    {
        // The editors are opened directly, without a main window, so the main window seen
        // afterwards can only come from the back button.
        foreach (var editor in new Window[] { Open<AgentEidtor>(), Open<AddProduct>(), Open<ProductEditor>() })
        {
            Press(editor, "Назад");
            Assert.IsType<MainWindow>(Opened.Last());
            Assert.True(Opened.Last().IsVisible);
            Assert.False(editor.IsVisible);
        }
    }
}
