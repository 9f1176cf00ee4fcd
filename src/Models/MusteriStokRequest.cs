/*
 * Pairs one customer record with one stock record in a single request.
 */
namespace MideTra.Models
{
    public class MusteriStokRequest
    {
        public MusteriDetayModel Musteri { get; set; }
        public StokModel Stok { get; set; }
    }

}
