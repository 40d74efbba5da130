/*
 * Sale row linking Agentid to Productid, with Product as its navigation.
 */
namespace Agents.Models;

public class Productsale
{
    public int Id { get; set; }
    public int Agentid { get; set; }
    public int Productid { get; set; }
    public Product Product { get; set; } = null!;
}
