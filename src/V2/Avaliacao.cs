namespace MilaLia.Avaliacoes.V2
{
    using MilaLia.Core;

    using ServiceStack.DataAnnotations;
    using ServiceStack.OrmLite;


	/// <summary>
	/// Pauta de Avaliação Preliminar
	/// </summary>
	public class Avaliacao
        :
        Detalhe
	{
		/// <summary>
        /// Identificador único
        /// </summary>
        public int Id { get; set; }

		/// <summary>
        /// Mínimo na escala
        /// </summary>
        public double MinimoBase100 { get; set; }

		/// <summary>
        /// Máximo na escala
        /// </summary>
        public double MaximoBase100 { get; set; }

		/// <summary>
        /// Nota lançada
        /// </summary>
        public string NotaValor { get; set; }
		
        /// <summary>
        /// Descrição da nota lançada
        /// </summary>
        public string NotaDescricao { get; set; }
		
        /// <summary>
        /// Indica se a nota é positiva
        /// </summary>
        public bool NotaPositiva { get; internal set; }
	}
}
