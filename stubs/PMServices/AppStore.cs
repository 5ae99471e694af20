// Stand-in for the app store's billing behind the maker's plugin: no purchase is paid on this machine, so every
// purchase is answered unpaid. Only a test's own code may set paysPurchases, for the game run in that test's process.
namespace PM
{
	public static class AppStore
	{
		public static bool paysPurchases;

		// whether the player paid the store for the product
		public static bool Pay(string productId)
		{
			return paysPurchases;
		}
	}
}
