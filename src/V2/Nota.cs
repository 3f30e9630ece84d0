namespace MilaLia.Avaliacoes.V2
{
    using ServiceStack.DataAnnotations;
    using ServiceStack.OrmLite;
	
	/// <summary>
	/// Nota keeps Valor as a string, not a number. Each grade covers the range from MinBase100 to
	/// MaxBase100.
	/// </summary>
	public class Nota
	{
		/// <summary>
		/// Valor de referencia ex 1
		/// </summary>
		public string Valor { get; set; }

		/// <summary>
		/// Descrição ex: Ultrapassa as espectativas
		/// </summary>
		public string Descricao { get; set; }

		/// <summary>
		/// Minimo da Escala
		/// </summary>
		public double MinBase100
		{
			get; set;
		}

		/// <summary>
		/// Maximo da Escala
		/// </summary>
		public double MaxBase100
		{
			get; set;
		}
	}
}
