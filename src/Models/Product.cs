/*
 * Product row. Producttypeid and Productionpersoncount may be null, while Title, Articlenumber and
 * Mincostforagent are declared non-nullable.
 */
namespace Agents.Models;

public class Product
{
    public int Id { get; set; }
    public string Title { get; set; } = null!;
    public int? Producttypeid { get; set; }
    public string Articlenumber { get; set; } = null!;
    public string? Description { get; set; }
    public string? Image { get; set; }
    public int? Productionpersoncount { get; set; }
    public decimal Mincostforagent { get; set; }
}
