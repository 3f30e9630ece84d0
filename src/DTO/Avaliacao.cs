using System;

namespace MilaLia.Avaliacoes.DTO
{
    /// <summary>
    /// DTO classe da Avaliação
    /// </summary>
    [Obsolete("Usar a API V2")]
    public class Avaliacao
    {
        #region Properties

        /// <summary>
        /// Id da avaliação
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// O nome de utilizador do Professor
        /// </summary>
        public string Professor { get; set; }

        /// <summary>
        /// O nome de utilizador do Aluno avaliado
        /// </summary>
        public string Aluno { get; set; }

        /// <summary>
        /// Guid da disciplina avaliada
        /// </summary>
        public string Disciplina { get; set; }


        /// <summary>
        /// Guid do Módulo da avaliação
        /// </summary>
        public string Modulo { get; set; }

        /// <summary>
        /// Data da Avaliação
        /// </summary>
        public DateTime? Data { get; set; }

        /// <summary>
        /// Nota do Aluno
        /// </summary>
        public string Nota { get; set; }

        /// <summary>
        /// PK do Ano lectivo em causa
        /// </summary>
        public int PK_Ano { get; set; }

        /// <summary>
        /// Ano lectivo em causa
        /// </summary>
        public int AnoLectivo { get; set; }


        /// <summary>
        /// PK da Turma do aluno
        /// </summary>
        public int PK_Turma { get; set; } 

        #endregion
    }
}
