/*
 * SQLite row storing the API URL; Id is assigned on insert.
 */
using SQLite;

namespace MideTra.Models;

public class Settings
{
	[PrimaryKey, AutoIncrement]
	public int Id { get; set; }
	public string ApiUrl { get; set; }
}
