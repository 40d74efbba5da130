namespace Agents.Models;

/// <summary>One row of the main window's list of an agent's products.</summary>
public class ProductDTO
{
    public string Title { get; set; } = null!;
    public string? Image { get; set; }
    public int? Producttypeid { get; set; }
    public int? Productionpersoncount { get; set; }
    public decimal Mincostforagent { get; set; }
    public int SalesCount { get; set; }
    public int ProductDiscount { get; set; }
    public string? Description { get; set; }
    public string Articlenumber { get; set; } = null!;
}
