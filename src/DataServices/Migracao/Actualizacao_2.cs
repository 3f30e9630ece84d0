/*
 * Brings the Avaliacao table to schema version 2 by adding nine columns: NotaId, Ano, Turma,
 * Momento, Actividade, Escola, AplicacaoOrigem, NotaFantasia and Matricula. Run passes control to
 * MotherRun of the Atualizacao base class. ChildRun, an override of that base, holds the column
 * changes. CreatedOn fixes where this update falls in BDUpdater's order.
 */
using System;
using System.Data;
using ServiceStack.OrmLite;

namespace MilaLia.Avaliacoes.DataServices.Migracao
{
    /// <summary>
    /// Second schema version: adds to Avaliacao the columns that DAL.Avaliacao maps beyond version 1.
    /// </summary>
    internal class Actualizacao_2 : Atualizacao, IUpdateBD
    {
        protected override int Version
        {
            get
            {
                return 2;
            }
        }

        public DateTime CreatedOn
        {
            // A constant date, so this update keeps the same place among the others however and
            // whenever the program runs.
            get { return new DateTime(2015, 09, 1, 10, 0, 0); }
        }

        public void Run()
        {
            MotherRun();
        }

        protected override void ChildRun()
        {
            using (IDbConnection conn = Factory.Conn.OpenDbConnection())
            {
                // The lengths are the ones that the StringLength attributes of DAL.Avaliacao give.
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.NotaId, defaultValue: "0");
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.Ano);
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.Turma);
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.Momento);
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.Actividade);
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.Escola);
                // NotaId and AplicacaoOrigem get the default 0. The other seven columns are added
                // without a default.
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.AplicacaoOrigem, defaultValue: "0");
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.NotaFantasia);
                conn.AddColumnIfNotExists<DAL.Avaliacao>(x => x.Matricula);
            }
        }
    }
}
