/*
 * Holds a BIRIMKODU and BIRIMADI pair as two plain strings, with no serialization attributes.
 */
namespace MideTra.Models
{
    public class AnaBirimModel
    {
        public string BIRIMKODU { get; set; }
        public string BIRIMADI { get; set; }

    }
}
