/*
 * Provides the application name used when recording database version history.
 */
namespace MilaLia.Avaliacoes
{
    internal class C
	{
		public static string APP_NAME = "MilaLia.Avaliacoes";
	}
}
