using System;

namespace Esempio {

  /// <summary>
  /// Uses the two shared classes: ExcelInterop on the .xlsx named on the command line, then
  /// Anagrafici on a line of "name:value" items.
  /// </summary>
  static class Program {

    static int Main(string[] args) {

      if (args.Length < 1) {

        Console.WriteLine("uso: Esempio.exe <file.xlsx>");
        return 1;
      }

      ExcelInterop xl = new ExcelInterop();
      if (!xl.OpenFile(args[0], false)) {

        Console.WriteLine("impossibile aprire " + args[0]);
        return 1;
      }
      xl.SetCellValue(1, 1, "Totale immobilizzazioni");
      xl.SetCellValutaValue(1, 2, 1234.56, true, "€ ");
      xl.SetCellFormula(2, 2, "=B1*2");
      xl.SetCellValue(3, 1, "Cella con bordo");
      xl.SetCellBorders(3, 1, 1, 1, 1, 1);
      xl.AddRowBelow(1);
      xl.SetSheetName(1, "Esempio");
      xl.Save(true);

      // Save(true) closes Excel; OpenFile starts it again to read the file back.
      xl.OpenFile(args[0], false);
      Console.WriteLine("Esempio!A1 = " + xl.GetCellValue(1, 1) + ", B1 = " + xl.GetCellValue(1, 2) + ", A4 = " + xl.GetCellValue(4, 1));
      xl.Quit();

      Anagrafici a = new Anagrafici();
      a.Push("Denominazione:ESEMPIO S.R.L.\tSede:  VIA ROMA 1, MILANO");
      Console.WriteLine("denominazione = " + a.value_by_name("Ang:Denominazione"));
      Console.WriteLine("sede = [" + a.value_by_name("SEDE") + "]");
      return 0;
    }
  }
}
