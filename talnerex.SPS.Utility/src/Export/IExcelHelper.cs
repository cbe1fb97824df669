/*
 * Contract for turning column names plus string rows into an Excel stream, and a stream back into
 * that pair.
 */
namespace talnerex.SPS.Utility.Export
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public interface IExcelHelper
    {
        MemoryStream GenerateExcel(IList<string> columnNames, List<List<string>> translations, int[] hiddenFieldsIndices = null);

        Tuple<IList<string>, List<List<string>>> ToLists(Stream stream);
    }
}
