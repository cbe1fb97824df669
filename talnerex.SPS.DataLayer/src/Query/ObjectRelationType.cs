/*
 * Query-side relation kinds. Values 0 to 5 match the schema enum, but 6 is Custom here and
 * ManyToOne there.
 */
namespace talnerex.SPS.DataLayer.Query
{
  internal enum ObjectRelationType
  {
    OneToMany,
    ManyToMany,
    NullOrOneToOne,
    ZeroOrOneToMany,
    OneToOne,
    NoRelation,
    Custom,
    Unknown,
  }
}
