/*
 * A two-valued choice of whether data loss is allowed or not.
 */
namespace talnerex.SPS.DataLayer.SchemaBizLogic
{
    public enum AllowDataLoss
    {
        Allow,
        NotAllow
    }
}
