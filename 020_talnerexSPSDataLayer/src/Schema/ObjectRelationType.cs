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
  }
}
