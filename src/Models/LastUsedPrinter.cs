/*
 * A sqlite-net row holding YaziciAdi under an auto-incremented Id.
 */
using SQLite;

namespace MideTra.Models
{
    public class LastUsedPrinter
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }  
        public string YaziciAdi { get; set; }
    }
}
