namespace MideTra {
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant {
		public Resource ()
		{
		}

	}
}
