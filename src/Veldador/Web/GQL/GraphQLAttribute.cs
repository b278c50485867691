/*
 * Defines the attributes the GraphQL builder reads through reflection. GraphQLAttribute marks a
 * field for inclusion and gives its name, a preset list, an InternalPreset for nested types and a
 * Jsonb flag for raw string values. GraphQLOnConflictAttribute makes inserts of the type write an
 * on_conflict clause. GraphQLClassAttribute gives the table name used in place of the CLR type
 * name.
 */
using System;

namespace Veldador.Web.GQL
{
  [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
  public class GraphQLAttribute : Attribute
  {
    // See the attribute guidelines at
    //  http://go.microsoft.com/fwlink/?LinkId=85236
    private readonly string name;
    /// <summary>
    /// A '|'-separated list matched by MatchPreset. The first two constructors leave it null, so
    /// those fields are left out whenever a preset is requested.
    /// </summary>
    public string Preset { get; private set; }
    public string InternalPreset { get; private set; }
    public bool Jsonb { get; private set; }

    public string Name
    {
      get
      {
        return name;
      }
    }

    public GraphQLAttribute(string _name)
    {
      this.name = _name;
      Jsonb = false;
    }

    public GraphQLAttribute(string _name, bool jsonb)
    {
      this.name = _name;
      Jsonb = jsonb;
    }

    public GraphQLAttribute(string _name, string mode, bool jsonb = false, string internalMode = null)
    {
      this.name = _name;
      Preset = mode;
      Jsonb = jsonb;
      InternalPreset = internalMode;
    }

    /// <summary>
    /// Leaves Name null, so the builder uses the field's own name.
    /// </summary>
    public GraphQLAttribute() { }
  }

  [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
  public class GraphQLOnConflictAttribute : Attribute
  {
    public string Name { get; private set; }

    public GraphQLOnConflictAttribute() { }
    public GraphQLOnConflictAttribute(string name)
    {
      Name = name;
    }
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
  public class GraphQLClassAttribute : Attribute
  {
    // See the attribute guidelines at
    //  http://go.microsoft.com/fwlink/?LinkId=85236
    private readonly string name;

    public string Name
    {
      get
      {
        return name;
      }
    }

    public GraphQLClassAttribute(string _name)
    {
      this.name = _name;
    }
  }
}
