/*
 * Wrapper for a single KOD string, which may be null.
 */
namespace MideTra.Models;

public class OzelKodModel
{
	public string? KOD { get; set; }
}
