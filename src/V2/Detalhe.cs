namespace MilaLia.Avaliacoes.V2
{
    using MilaLia.Core;

    using ServiceStack.DataAnnotations;
    using ServiceStack.OrmLite;

    using System;

	/// <summary>
	/// Pauta de Avaliação Preliminar
	/// </summary>
	public class Detalhe
	{
        /// <summary>
        /// Professor
        /// </summary>
        public string Professor { get; set; }
		
        /// <summary>
        /// Aluno
        /// </summary>
        public string Aluno { get; set; }
		
        /// <summary>
        /// Disciplina
        /// </summary>
        public string Disciplina { get; set; }
		
        /// <summary>
        /// Módulo
        /// </summary>
        public string Modulo { get; set; }
		
        /// <summary>
        /// Data
        /// </summary>
        public DateTime? Data { get;  set; }
		
        /// <summary>
        /// Momento de reflexão
        /// </summary>
        public string Momento { get; set; }
		
        /// <summary>
        /// Ano Lectivo
        /// </summary>
        public int AnoLectivo { get; set; }
		
        /// <summary>
        /// Actividade
        /// </summary>
        public string Actividade { get; set; }
		
        /// <summary>
        /// Turma
        /// </summary>
        public string Turma { get; set; }
		
        /// <summary>
        /// Ano
        /// </summary>
        public string Ano { get; set; }
		
        /// <summary>
        /// Escola
        /// </summary>
        public string Escola { get; set; }

        /// <summary>
        /// Matrícula. Every field here is a plain
        /// string or number with no attributes, so OrmLite maps each one straight to a column of
        /// the same name. Data is the only nullable field; AnoLectivo is a non-nullable int and
        /// defaults to 0 when no value is read. Avaliacao inherits all of these fields, so renaming
        /// one also renames the matching Avaliacao column.
        /// </summary>
        public string Matricula { get; set; }
	}
}
