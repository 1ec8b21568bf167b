/*
 * Entry point: creates one Engine and starts it.
 */
namespace SharpBot
{
	public class JiveBot
	{
		public static void Main()
		{
			// instantiate engine
			Engine currentEngine = new Engine();
			currentEngine.Start();
			
		}
		
	}
}
