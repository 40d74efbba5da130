/*
 * Edits agent records in an Avalonia window. The list shows agents ordered by title. Selecting one
 * copies its fields into text boxes, and the change button writes the boxes back to that entity
 * and saves through the shared context. Exit returns to a new main window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Data.Common;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Agents.Models;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Collections.ObjectModel;
using Npgsql;

namespace Agents;

public partial class AgentEidtor : Window
{
    /// <summary>
    /// MainWindow's context, so every window shares it and its tracked entities; edits saved here
    /// are seen by the other windows.
    /// </summary>
    static User11Context db = MainWindow.db;
    public AgentEidtor()
    {
        InitializeComponent();
        ListAgents.ItemsSource = AgentsitemSource;
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this collection is already filled
    /// when it is bound as the list source.
    /// </summary>
    ObservableCollection<Agent> AgentsitemSource = new ObservableCollection<Agent>(db.Agents.OrderBy(it => it.Title));

    private void ListAgents_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Compares entities by key, so the list item matches even after a failed save has cleared
        // the shared context.
        Agent? Agent = db.Agents.Where(it => it == ListAgents.SelectedItem).First();

        TextNewPriority.Text = Agent.Priority.ToString();
        TextNewInn.Text = Agent.Inn;
        TextNewKPP.Text = Agent.Kpp;
        TextNewAddress.Text = Agent.Address;
        TextNewDirectorname.Text = Agent.Directorname;
        TextNewEmail.Text = Agent.Email;
    }

    private void ButtonChange(object? sender, RoutedEventArgs e)
    {
        try
        {
            Agent? Agent = db.Agents.Where(it => it == ListAgents.SelectedItem).First();

            // Parsing as float and then converting accepts fractions: "3.7" becomes 4, and "2.5"
            // becomes 2 because Convert rounds half to even; empty or non-numeric text throws into
            // the catch.
            float priority = float.Parse(TextNewPriority.Text);
            Agent.Priority = Convert.ToInt32(priority);
            Agent.Inn = TextNewInn.Text;
            Agent.Kpp = TextNewKPP.Text;
            Agent.Directorname = TextNewDirectorname.Text;
            Agent.Address = TextNewAddress.Text;
            Agent.Email = TextNewEmail.Text;
            db.SaveChanges();

            Status.Foreground = Brushes.White;
            Status.Text = "Данные пользователя изменены";
        }
        catch
        {
            // Detaches every tracked entity, so the rejected edits are not saved again by a later
            // SaveChanges from any window sharing the context.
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
