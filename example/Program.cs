// The library's example: a host whose App.config sets I9CnnStr saves two grades and goes through
// the API's calls, printing what each returns.
using System;
using System.IO;
using MilaLia.Avaliacoes;

// The SQL Server stand-in keeps each database as a .db file beside the program: start anew.
foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.db")) File.Delete(file);

// The user name given here is the one the tests find as CreatedBy and ModifiedBy of the rows this
// API saves.
var api = new API("prof.silva");
var matematica = new MilaLia.Avaliacoes.DTO.Avaliacao { Professor = "prof.silva", Aluno = "ana", Disciplina = "MAT", Modulo = "M1", Data = new DateTime(2015, 6, 10), Nota = "15", AnoLectivo = 2015, PK_Ano = 10, PK_Turma = 3 };
// Id stays 0, so this grade is inserted. Its Nota is a single space, so it later counts as blank
// when module M2 is asked about.
var fisica = new MilaLia.Avaliacoes.DTO.Avaliacao { Professor = "prof.silva", Aluno = "ana", Disciplina = "FIS", Modulo = "M2", Data = new DateTime(2015, 6, 20), Nota = " ", AnoLectivo = 2015, PK_Ano = 10, PK_Turma = 3 };
// The interpolation calls GravarAvaliacao before it reads matematica.Id, so the Id printed is the
// one the save filled in.
Console.WriteLine($"GravarAvaliacao(MAT M1 15): {api.GravarAvaliacao(matematica)}, Id {matematica.Id}");
Console.WriteLine($"GravarAvaliacao(FIS M2 blank): {api.GravarAvaliacao(fisica)}, Id {fisica.Id}");
matematica.Nota = "16";
// The Id is the one from the first save, so this call updates that row to 16 instead of adding a
// second MAT M1 grade.
Console.WriteLine($"GravarAvaliacao(MAT M1 16, Id {matematica.Id}): {api.GravarAvaliacao(matematica)}");

Console.WriteLine($"ListarIDDaAvaliacao(ana, MAT, M1): {api.ListarIDDaAvaliacao("ana", "MAT", "M1")}");
// The int overload finds the grade by the year 2015 instead of by module.
Console.WriteLine($"ListarIDDaAvaliacao(ana, FIS, 2015): {api.ListarIDDaAvaliacao("ana", "FIS", 2015)}");
foreach (var a in api.ListarAvaliacoesDoAlunoEntre("ana", new DateTime(2015, 6, 1), new DateTime(2015, 6, 30)))
    Console.WriteLine($"ListarAvaliacoesDoAlunoEntre(ana, June 2015): Id {a.Id} {a.Disciplina} {a.Modulo} {a.Data:yyyy-MM-dd} nota '{a.Nota}'");
Console.WriteLine($"ListarAvaliacoesDoAlunoEntre(null, ...): {api.ListarAvaliacoesDoAlunoEntre(null, DateTime.MinValue, DateTime.MaxValue).Count} grades (a null aluno is a mistake the API checks)");
var doAluno = api.ListarAvaliacaoDoAluno("ana", "MAT", "M1");
Console.WriteLine($"ListarAvaliacaoDoAluno(ana, MAT, M1): Id {doAluno.Id} nota {doAluno.Nota}");
Console.WriteLine($"ListarSeExisteNotasAoModulo(M1): {api.ListarSeExisteNotasAoModulo("M1")}; (M2, blank nota): {api.ListarSeExisteNotasAoModulo("M2")}");
Console.WriteLine($"ListarIDsAvaliacaoADisciplinaEModulo(MAT, M1): [{string.Join(", ", api.ListarIDsAvaliacaoADisciplinaEModulo("MAT", "M1"))}]");

api.ApagaAvaliacao(matematica.Id);
// The delete is soft, so the row stays in the table. It no longer counts for the notas check or
// the id list, so both show M1 as empty.
Console.WriteLine($"ApagaAvaliacao({matematica.Id}): M1 has notas {api.ListarSeExisteNotasAoModulo("M1")}, ids [{string.Join(", ", api.ListarIDsAvaliacaoADisciplinaEModulo("MAT", "M1"))}]");
api.ApagaAvaliacao(999);
Console.WriteLine("ApagaAvaliacao(999): an unknown id is ignored");
// Restores the same row, so its original Id comes back in the list.
api.RecuperaAvaliacao(matematica.Id);
Console.WriteLine($"RecuperaAvaliacao({matematica.Id}): ids [{string.Join(", ", api.ListarIDsAvaliacaoADisciplinaEModulo("MAT", "M1"))}]");
var porId = api.ListarAvaliacao(fisica.Id);
Console.WriteLine($"ListarAvaliacao({fisica.Id}): {porId.Aluno} {porId.Disciplina} {porId.Modulo} {porId.Data:yyyy-MM-dd}");
