/*
 * Product category row holding an Id and a Title.
 */
namespace Agents.Models;

public class Producttype
{
    public int Id { get; set; }
    public string Title { get; set; } = null!;
}
