using System;
using talnerex.SPS.BizLayer.Common.Tabulators;

namespace talnerex.SPS.BizLayer.Client.Tabulators
{
    /// <summary>
    /// A tabulator with its child tabulators, as the navigation trees show it. Sorts like its tabulator.
    /// </summary>
    [Serializable]
    public class TabulatorTreeInfo : IComparable
    {
        public TabulatorTreeInfo(TabulatorInfo tabulator, TabulatorTreeInfo[] childs)
        {
            Tabulator = tabulator;
            Childs = childs;
        }

        public TabulatorInfo Tabulator { get; private set; }

        public TabulatorTreeInfo[] Childs { get; private set; }

        public int CompareTo(object obj)
        {
            return Tabulator.CompareTo(((TabulatorTreeInfo)obj).Tabulator);
        }
    }
}
