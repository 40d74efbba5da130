/*
 * Row of the agent table. Title is declared non-nullable, the contact fields may be null, and
 * Priority is a plain integer.
 */
namespace Agents.Models;

public class Agent
{
    public int Id { get; set; }
    public string Title { get; set; } = null!;
    public string? Inn { get; set; }
    public string? Kpp { get; set; }
    public string? Directorname { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? Email { get; set; }
    public string? Image { get; set; }
    public int Priority { get; set; }
}
