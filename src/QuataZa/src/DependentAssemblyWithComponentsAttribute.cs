/*
 * An assembly attribute giving a file-name pattern; the binder loads and binds matching files
 * beside the binder's own assembly. It may be repeated.
 */
using System;

namespace JetBrains.Container
{
  [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple=true)]
	public class DependentAssemblyWithComponentsAttribute : Attribute
	{
	  private readonly string myNameWoildcard;

	  public DependentAssemblyWithComponentsAttribute(string nameWoildcard)
	  {
	    myNameWoildcard = nameWoildcard;
	  }

    public string NameWoildcard
    {
      get { return myNameWoildcard; }
    }
	}
}
