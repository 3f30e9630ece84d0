/*
 * Defines the OrmLite table models for assessments in the dbo schema. BaseTableClass gives each
 * model that derives from it an auto-increment Id plus audit columns for creation, modification
 * and deletion. Avaliacao, AvaliacaoDescritiva and AvaliacaoNotas derive from it and add their own
 * columns. StringLength attributes fix the size of the string columns that carry them.
 */
using System;

using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System.ComponentModel.DataAnnotations;

namespace MilaLia.Avaliacoes.DataServices.DAL
{
    /// <summary>
    /// Every derived model's table is placed in the dbo schema.
    /// </summary>
    [Schema("dbo")]
    internal abstract class BaseTableClass
    {
		/// <summary>
		/// OrmLite leaves this column out of inserts and lets the database assign it.
		/// </summary>
		[AutoIncrement()]
        public int Id
        {
            get;set;
        }

        /// <summary>
        /// CreatedOn and ModifiedOn are non-nullable DateTime, so an unset value is
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime CreatedOn
        {
            get; set;
        }

        [StringLength(255)]
        public string CreatedBy
        {
            get; set;
        }

        public DateTime ModifiedOn
        {
            get; set;
        }

        [StringLength(255)]
        public string ModifiedBy
        {
            get; set;
        }

        /// <summary>
        /// Nullable, so a row can carry no deletion time at all.
        /// </summary>
        public DateTime? DeletedOn
        {
            get; set;
        }

        [StringLength(255)]
        public string DeletedBy
        {
            get; set;
        }
    }

	/// <summary>
	/// The dbo.Avaliacao table is first created by Actualizacao_1 with only part of these columns,
	/// and the others must come from later migrations. Strings without StringLength were created
	/// there as varchar(8000).
	/// </summary>
	internal class Avaliacao : BaseTableClass
	{
		public int NotaId
		{
			get; set;
		}

		public string Aluno
		{
			get; set;
		}

        public string Professor
        {
            get; set;
        }

        public string Ano
        {
            get; set;
        }

        public string Turma
        {
            get; set;
        }

        public int AnoLectivo
        {
            get; set;
        }

        public string Disciplina
        {
            get; set;
        }

        public string Modulo
        {
            get; set;
        }

        public DateTime? Data
        {
            get; set;
        }

        public string Momento
        {
            get; set;
        }

        public string Actividade
        {
            get; set;
        }

        [StringLength(255)]
        public string Escola
        {
            get; set;
        }

        public int AplicacaoOrigem
        {
            get; set;
        }

        [StringLength(255)]
        public string NotaFantasia
        {
            get; set;
        }

		/// <summary>
		/// Id interno do aluno. Não confundir com a expressão 'Indentificador Único do Aluno'.
		/// </summary>
        [StringLength(255)]
        public string Matricula
        {
            get; set;
        }

        /// <summary>
        /// Classificação do Aluno.
        /// </summary>
        [StringLength(50)]
        [Obsolete]
        public string Nota
        {
            get; set;
        }

		[Obsolete]
        public int PK_Ano
        {
            get; set;
        }

		[Obsolete]
		public int PK_Turma
		{
			get; set;
		}
    }

    /// <summary>
    /// Professor and Aluno allow 1000 characters here, unlike the unsized strings in Avaliacao.
    /// </summary>
    internal class AvaliacaoDescritiva : BaseTableClass
    {
        [StringLength(1000)]
        public string Professor
        {
            get; set;
        }

        [StringLength(1000)]
        public string Aluno
        {
            get; set;
        }

        [StringLength(255)]
        public string Disciplina
        {
            get; set;
        }

        [StringLength(255)]
        public string Modulo
        {
            get; set;
        }

        public DateTime? Data
        {
            get; set;
        }

        [StringLength(255)]
        public string Momento
        {
            get; set;
        }

        public int AnoLectivo
        {
            get; set;
        }

        public string Actividade
        {
            get; set;
        }

        [StringLength(255)]
        public string Turma
        {
            get; set;
        }

        [StringLength(255)]
        public string Ano
        {
            get; set;
        }

        [StringLength(255)]
        public string Escola
        {
            get; set;
        }

        public int AplicacaoOrigem
        {
            get; set;
        }

        /// <summary>
        /// Has no StringLength, so its size is left to OrmLite's default for strings.
        /// </summary>
        public string Descricao
        {
            get; set;
        }
        /// <summary>
        /// Id interno do aluno. Não confundir com a expressão 'Indentificador Único do Aluno'.
        /// </summary>
        [StringLength(255)]
        public string Matricula
        {
            get; set;
        }
    }

    /// <summary>
    /// Each row pairs a grade Valor and Descricao with the MinimoBase100 and MaximoBase100 bounds.
    /// </summary>
    internal class AvaliacaoNotas : BaseTableClass
    {
        /// <summary>
        /// Valor da Nota
        /// </summary>
        [StringLength(50)]
        public string Valor
        {
            get; set;
        }

        /// <summary>
        /// Descrição da Nota
        /// </summary>
        [StringLength(500)]
        public string Descricao
        {
            get; set;
        }

        public double MinimoBase100
        {
            get; set;
        }

        public double MaximoBase100
        {
            get; set;
        }
    }
}
