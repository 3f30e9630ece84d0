/*
 * Reads and writes student assessment records through OrmLite, copying fields between the stored
 * DataServices.DAL.Avaliacao entity and the DTO.Avaliacao handed to callers. Every method opens
 * its own connection from DataServices.Factory.Conn and disposes it before returning, so no
 * connection state carries over between calls. Deletion is soft: a record is stamped with
 * DeletedBy and DeletedOn and is restored by clearing them, and several listing queries filter
 * those rows out. The user given to the constructor is stamped into the audit columns on every
 * write, and only the save path is serialised by a process-wide lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ServiceStack.OrmLite;
using System.Linq;
using System.Linq.Expressions;
using MilaLia.Avaliacoes.DataServices.DAL;

namespace MilaLia.Avaliacoes
{
    /// <summary>
    /// Classe da API para interface com os dados das Avaliações
    /// </summary>
    [Obsolete("Usar a API V2")]
    public class API
    {

        /// <summary>
        /// Static, so one lock object is shared by every API instance in the process; only
        /// GravarAvaliacao takes it.
        /// </summary>
        static object semaphore = new object();
        /// <summary>
        /// User name written into CreatedBy, ModifiedBy and DeletedBy on writes made through this
        /// instance.
        /// </summary>
        string user;

        #region Constructor

        /// <summary>
        /// Inicia uma nova instância da API
        /// </summary>
        /// <param name="user">Utilizador (de RDE) que está a realizar as operações</param>
        public API(string user)
        {
            // Runs the factory's data-store setup on each construction, before any method opens a
            // connection through Factory.Conn.
            DataServices.Factory.BuildDataStore();
            this.user = user;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Grava uma avaliação
        /// </summary>
        /// <param name="avaliacao"></param>
        /// <returns>Boolean com o sucesso da operação</returns>
        public bool GravarAvaliacao(DTO.Avaliacao avaliacao)
        {

            // Serialises the lookup, save and id read-back across all instances in the process, so
            // two concurrent saves do not interleave.
            lock (semaphore)
            {
                try
                {
                    using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
                    {
                        // An Id of 0, or one with no row, yields null, and a blank entity then
                        // lets the same copy-and-save path serve both insert and update.
                        DataServices.DAL.Avaliacao avali = dbConn.GetByIdOrDefault<DataServices.DAL.Avaliacao>(avaliacao.Id);
                        if (avali == null) avali = new DataServices.DAL.Avaliacao();

                        // Only a new entity whose Id is still 0 gets creation stamps; an existing
                        // row keeps its original CreatedBy and CreatedOn.
                        if (avali.Id == 0)
                        {
                            avali.CreatedBy = this.user;
                            avali.CreatedOn = DateTime.Now;
                        }
                        avali.ModifiedBy = this.user;
                        avali.ModifiedOn = DateTime.Now;
                        // Every business field is overwritten from the DTO, so null or default
                        // values in the DTO replace stored values on update, while the deletion
                        // columns are left untouched.
                        avali.Aluno = avaliacao.Aluno;
                        avali.Data = avaliacao.Data;
                        avali.Disciplina = avaliacao.Disciplina;
                        avali.Modulo = avaliacao.Modulo;
                        avali.Nota = avaliacao.Nota;
                        avali.Professor = avaliacao.Professor;
                        avali.PK_Ano = avaliacao.PK_Ano;
                        avali.AnoLectivo = avaliacao.AnoLectivo;
                        avali.PK_Turma = avaliacao.PK_Turma;


                        dbConn.Save(avali);

                        // If the entity's Id is still 0 after Save, the generated key is read back
                        // and written into the caller's DTO, so the caller can use avaliacao.Id
                        // afterwards.
                        if (avali.Id == 0) avaliacao.Id = (int)dbConn.GetLastInsertId();

                    }

                    return true;

                }
                catch (Exception)
                {
                    // Any exception, from opening the connection to reading the id, becomes false,
                    // and the caller gets no detail.
                    return false;
                }
            }

        }

        /// <summary>
        /// Lista o Identificador da avaliação
        /// </summary>
        /// <param name="aluno"></param>
        /// <param name="disciplina"></param>
        /// <param name="modulo"></param>
        /// <returns>ID da avaliação</returns>
        public int ListarIDDaAvaliacao(string aluno, string disciplina, string modulo)
        {
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                // Avaliacao here resolves to the DAL entity through the using directive. The match
                // includes soft-deleted rows, and when several rows match only the first one
                // returned is used; 0 means none was found.
                List<Avaliacao> listaAvalicoes = dbConn.Select<Avaliacao>(x => x.Aluno == aluno && x.Disciplina == disciplina && x.Modulo == modulo);
                if (listaAvalicoes.Count == 0) return 0;
                return listaAvalicoes.First().Id;
            }
        }

        /// <summary>
        /// Lista o Identificador da avaliação
        /// </summary>
        /// <param name="aluno"></param>
        /// <param name="disciplina"></param>
        /// <param name="anoLectivo"></param>
        /// <returns>ID da avaliação</returns>
        public int ListarIDDaAvaliacao(string aluno, string disciplina, int anoLectivo)
        {
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                // Same lookup keyed on the school year instead of the module; for example, no row
                // for that student, subject and year returns 0.
                List<Avaliacao> listaAvalicoes = dbConn.Select<Avaliacao>(x => x.Aluno == aluno && x.Disciplina == disciplina && x.AnoLectivo == anoLectivo);
                if (listaAvalicoes.Count == 0) return 0;
                return listaAvalicoes.First().Id;
            }
        }

        /// <summary>
        /// Lista as avaliações do aluno entre datas
        /// </summary>
        /// <param name="aluno">Username do Aluno</param>
        /// <param name="inicio">Data Inicial</param>
        /// <param name="termo">Data Final</param>
        /// <returns>Lista de avaliações</returns>
        public List<DTO.Avaliacao> ListarAvaliacoesDoAlunoEntre(string aluno, DateTime inicio, DateTime termo)
        {
            List<DTO.Avaliacao> avaliacoes = new List<DTO.Avaliacao>();

            // A null student returns an empty list without touching the database.
            if (aluno == null) return avaliacoes;

            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                // Both date bounds are inclusive and soft-deleted rows are excluded; rows with a
                // null Data fail the range comparisons in SQL and are not returned.
                List<Avaliacao> listaAvalicoes = dbConn.Select<Avaliacao>(x => (x.Aluno == aluno && x.Data >= inicio && x.Data <= termo && x.DeletedOn == null));

                foreach (Avaliacao item in listaAvalicoes)
                {
                    avaliacoes.Add(new DTO.Avaliacao { Id = item.Id, Aluno = item.Aluno, Data = item.Data, Disciplina = item.Disciplina, Modulo = item.Modulo, Nota = item.Nota, Professor = item.Professor, AnoLectivo = item.AnoLectivo, PK_Ano = item.PK_Ano, PK_Turma = item.PK_Turma });
                }

            }

            return avaliacoes;
        }

        /// <summary>
        /// Devolve uma avaliação
        /// </summary>
        /// <param name="aluno"></param>
        /// <param name="disciplina"></param>
        /// <param name="modulo"></param>
        /// <returns>Avaliação</returns>
        public DTO.Avaliacao ListarAvaliacaoDoAluno(string aluno, string disciplina, string modulo)
        {
            // Reuses the module lookup, so when nothing matches the id passed on is 0.
            int avaliacaoId = ListarIDDaAvaliacao(aluno, disciplina, modulo);
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                DataServices.DAL.Avaliacao avali = dbConn.GetByIdOrDefault<DataServices.DAL.Avaliacao>(avaliacaoId);
                // When no row is found, a blank entity supplies defaults, so the caller receives a
                // DTO with default fields rather than null.
                if (avali == null) avali = new DataServices.DAL.Avaliacao();

                // Aluno, Disciplina and Modulo come from the arguments, not the stored row, so
                // they are filled even in the blank result.
                return new DTO.Avaliacao { Aluno = aluno, AnoLectivo = avali.AnoLectivo, Data = avali.Data, Disciplina = disciplina, Id = avali.Id, Modulo = modulo, Nota = avali.Nota, PK_Ano = avali.PK_Ano, PK_Turma = avali.PK_Turma, Professor = avali.Professor };
            }
        }

        /// <summary>
        /// Elimina uma Avaliação
        /// </summary>
        /// <param name="id">ID da avaliação</param>
        public void ApagaAvaliacao(int id)
        {
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                DataServices.DAL.Avaliacao avali = dbConn.GetByIdOrDefault<DataServices.DAL.Avaliacao>(id);
                // An unknown id is ignored silently, and nothing signals the missing row.
                if (avali == null) return;
                // Soft delete: the row stays in the table and is hidden only from queries that
                // filter on DeletedOn or DeletedBy.
                avali.DeletedBy = this.user;
                avali.DeletedOn = DateTime.Now;
                avali.ModifiedBy = this.user;
                avali.ModifiedOn = DateTime.Now;

                dbConn.Save(avali);

            }

        }

        /// <summary>
        /// Recupera uma Avaliação apagada
        /// </summary>
        /// <param name="id">ID da avaliação</param>
        public void RecuperaAvaliacao(int id)
        {
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                DataServices.DAL.Avaliacao avali = dbConn.GetByIdOrDefault<DataServices.DAL.Avaliacao>(id);
                if (avali == null) return;
                // Clearing both deletion columns makes the row visible again to queries filtering
                // on either DeletedOn or DeletedBy.
                avali.DeletedBy = null;
                avali.DeletedOn = null;
                avali.ModifiedBy = this.user;
                avali.ModifiedOn = DateTime.Now;

                dbConn.Save(avali);

            }

        }

        /// <summary>
        /// Indica se um módulo já tem notas
        /// </summary>
        /// <param name="modulo"></param>
        /// <returns> bool </returns>
        public bool ListarSeExisteNotasAoModulo(string modulo)
        {
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                // Checks deletion by DeletedBy rather than DeletedOn; ApagaAvaliacao and
                // RecuperaAvaliacao set and clear the two together. A row counts only if its grade
                // is not blank after trimming.
                if (dbConn.Select<Avaliacao>(x => x.Modulo == modulo && x.Nota.Trim() != "" && x.DeletedBy == null).FirstOrDefault() != null) return true;
                return false;
            }
        }

        /// <summary>
        /// Retorna uma Avaliação
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DTO.Avaliacao ListarAvaliacao(int id)
        {
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                DataServices.DAL.Avaliacao avali = dbConn.GetByIdOrDefault<DataServices.DAL.Avaliacao>(id);
                // A missing row yields a blank entity rather than null.
                if (avali == null) avali = new DataServices.DAL.Avaliacao();

                // Id is taken from the argument, so a DTO for a missing row still carries the
                // requested id while its other fields are defaults.
                return new DTO.Avaliacao { Aluno = avali.Aluno, AnoLectivo = avali.AnoLectivo, Data = avali.Data, Disciplina = avali.Disciplina, Id = id, Modulo = avali.Modulo, Nota = avali.Nota, PK_Ano = avali.PK_Ano, PK_Turma = avali.PK_Turma, Professor = avali.Professor };
            }

        }

        /// <summary>
        /// Retorna uma Lista com os IDs de avaliações de uma disciplina e um módulo
        /// </summary>
        /// <param name="disciplina"></param>
        /// <param name="modulo"></param>
        /// <returns></returns>
        public List<int> ListarIDsAvaliacaoADisciplinaEModulo(string disciplina, string modulo)
        {
            using (var dbConn = DataServices.Factory.Conn.OpenDbConnection())
            {
                // Soft-deleted rows are excluded, and no match gives an empty list.
                List<DataServices.DAL.Avaliacao> avali = dbConn.Select<DataServices.DAL.Avaliacao>(x => x.Disciplina == disciplina && x.Modulo == modulo && x.DeletedOn == null);
                return avali.Select(x => x.Id).ToList();
            }
        }

        #endregion

    }

}
