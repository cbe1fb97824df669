/*
 * Makes every update and load hook fail with NotSupportedException. The constructor, tables and
 * row-copy helpers are inherited unchanged from EmptyLocalizer.
 */
using System;
using System.Data;

namespace talnerex.SPS.DataLayer.Localization
{
    public class BaseLocalizer : EmptyLocalizer
    {
        public BaseLocalizer(DataSet localizableData) : base(localizableData)
        {
        }

        public override void PrepareUpdate()
        {
            throw new NotSupportedException();
        }

        public override void FinalizeUpdate()
        {
            throw new NotSupportedException();
        }

        public override void FinalizeLoad()
        {
            throw new NotSupportedException();
        }
    }
}
