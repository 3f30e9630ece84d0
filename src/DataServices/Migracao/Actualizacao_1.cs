/*
 * First database migration, which creates the dbo.Avaliacao table when it is absent. BDUpdater
 * calls it through IUpdateBD.Run, placed in order by its fixed CreatedOn. Run hands over to
 * MotherRun, which skips the work when version 1 is already recorded. Otherwise MotherRun calls
 * ChildRun and then records the version with the DLL's file version.
 */
using System;
using System.Data;
using ServiceStack.OrmLite;

namespace MilaLia.Avaliacoes.DataServices.Migracao
{
    internal class Actualizacao_1 : Atualizacao, IUpdateBD
    {
        protected override int Version
        {
            get
            {
                // MotherRun compares this number with the version history, so it must differ from
                // every other migration's Version.
                return 1;
            }
        }

        public DateTime CreatedOn
        {
            // A constant, so this migration always sorts at the same place among the updates and
            // shows the same timestamp in BDUpdater.Erro.
            get { return new DateTime(2014, 09, 23, 16, 0, 31); }
        }

        public void Run()
        {
            MotherRun();
        }

        protected override void ChildRun()
        {
            // Factory.Conn must already be set, which Factory.BuildDataStore does before it runs
            // BDUpdater.
            using (IDbConnection conn = Factory.Conn.OpenDbConnection())
            {
                //---------------------------------------------------------------------------------------------------------//
                if (conn.TableExists("Avaliacao"))
                    return;

                // An existing Avaliacao table is left as it is even if its columns differ, and
                // MotherRun still records version 1 afterwards. Raw SQL fixes exact types such as
                // varchar(8000) and the identity primary key.
                conn.ExecuteSql("create table dbo.Avaliacao ("
                    + String.Join(", ", new string[] {
                                                        "Professor varchar(8000) null",
                                                         "Aluno varchar(8000) null",
                                                         "Disciplina varchar(8000) null",
                                                         "Modulo varchar(8000) null",
                                                         "Data datetime null",
                                                         "Nota varchar(50) null",
                                                         "PK_Ano int null default 0",
                                                         "AnoLectivo int null default 0",
                                                         "PK_Turma int null default 0",
                                                         "Id int identity primary key",
                                                         "CreatedOn datetime null",
                                                         "CreatedBy varchar(255) null",
                                                         "ModifiedOn datetime null",
                                                         "ModifiedBy varchar(255) null",
                                                         "DeletedOn datetime null",
                                                         "DeletedBy varchar(255) null",
                                                        })
                    + ")");
                //---------------------------------------------------------------------------------------------------------//   
            }
        }
    }
}
