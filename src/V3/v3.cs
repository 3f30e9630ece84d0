/*
 * Defines the V3 public assessment types. Detalhe extends V2.Detalhe with the source application
 * as an AppItem, and Avaliacao adds an Id, grade value and description, base-100 bounds and a
 * positive flag. AvaliacaoDescritiva stands alone with its own fields and the same AppItem
 * mapping.
 */
using MilaLia.Core.Shared;

using System;
using System.ComponentModel.DataAnnotations;

using V2 = MilaLia.Avaliacoes.V2;

namespace MilaLia.Avaliacoes.V3
{
	public class Detalhe : V2.Detalhe
    {
		AppItem _AplicacaoOrigem;
        public AppItem AplicacaoOrigem
		{
			get { return _AplicacaoOrigem; }
			set { _AplicacaoOrigem = value;	}
		}
		/// <summary>
		/// Maps the stored integer to the enum, and a value that AppItem does not define is
		/// ignored. For example 999 leaves AplicacaoOrigem at its previous value, or at AppItem's
		/// zero value on a new object.
		/// </summary>
		internal int AplicacaoOrigemBD 
		{ 
			get => (int) AplicacaoOrigem;
			set
			{
				if (Enum.IsDefined(typeof(AppItem), value))
					AplicacaoOrigem = (AppItem) value;
			}
		}
    }
    
    public class Avaliacao : Detalhe
    {
		public int Id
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

		public string NotaValor
		{
			get; set;
		}

        /// <summary>
        /// Descrição do Nivel de Sucesso Multiescala
        /// </summary>
		public string NotaDescricao
		{
			get; set;
		}

        /// <summary>
        /// Only code in this assembly can set it, so callers outside it read it but cannot change
        /// it.
        /// </summary>
        public bool NotaPositiva
		{
			get; internal set;
		}

		public string NotaFantasia
		{
			get; set;
		}
    }

    /// <summary>
    /// Adds nothing to V2.Nota and only gives the type a V3 name.
    /// </summary>
    public class Nota : V2.Nota
    {
	}	
    
    public class AvaliacaoDescritiva
    {
		public int Id
		{
			get; set;
		}

		public string Professor
		{
			get; set;
		}

		public string Aluno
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

		public int AnoLectivo
		{
			get; set;
		}

		public string Actividade
		{
			get; set;
		}

		public string Turma
		{
			get; set;
		}

		public string Ano
		{
			get; set;
		}

		public string Escola
		{
			get; set;
		}

		AppItem _AplicacaoOrigem;
        public AppItem AplicacaoOrigem
		{
			get { return _AplicacaoOrigem; }
			set { _AplicacaoOrigem = value;	}
		}
		/// <summary>
		/// Works the same way as Detalhe.AplicacaoOrigemBD: an undefined integer leaves
		/// AplicacaoOrigem unchanged.
		/// </summary>
		internal int AplicacaoOrigemBD 
		{ 
			get => (int) AplicacaoOrigem;
			set
			{
				if (Enum.IsDefined(typeof(AppItem), value))
					AplicacaoOrigem = (AppItem) value;
			}
		}

		public string Descricao
		{
			get; set;
		}

		public string Matricula
		{
			get; set;
		}
	}
}
