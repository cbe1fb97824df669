namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Schema-side relation kinds. There is no Custom or Unknown here.
  /// </summary>
  public enum ObjectRelationType
  {
    OneToMany,
    ManyToMany,
    NullOrOneToOne,
    ZeroOrOneToMany,
    OneToOne,
    NoRelation,

    /// <summary>The many side of a one-to-many relation, seen from that side.</summary>
    ManyToOne,

    /// <summary>Association (the link table of a many-to-many relation).</summary>
    Assoc = ManyToMany,
  }
}
