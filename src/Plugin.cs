/*
 * Registers the assembly as a plugin with the host framework. It supplies the display text and
 * declares a single module, the Module type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Workflow;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.UI;

namespace galvoVan {
public class Plugin : Slb.Ocean.Core.Plugin
{
  public override string	Name 			    { get { return "Data access for OpendTect (alroRio)"; } }
  public override string	AppVersion		{ get { return "2014.1" ; } }
  public override string  Description		{ get { return "This plugin serves to deliver direct access to Petrel data from within OpendTect."; } }
  public override string	ImageResourceName	{ get { return null; } }
  public override Uri	PluginUri  { get { return new Uri("http://www.vendor.example/products/plugin-pro"); } }

  /// <summary>
  /// yield return makes Modules a lazy sequence that holds only the Module type.
  /// </summary>
  public override IEnumerable<ModuleReference> Modules { get { yield return new ModuleReference(typeof(Module)); } }

  /// <summary>
  /// The identifier pairs the runtime type's full name with the assembly version, so the identifier
  /// changes whenever the assembly version changes.
  /// </summary>
  public override Slb.Ocean.Core.PluginIdentifier PluginId { get { return new Slb.Ocean.Core.PluginIdentifier(GetType().FullName, GetType().Assembly.GetName().Version); } }
  public override ModuleTrust Trust { get { return new ModuleTrust("Default"); } }

  public override string Author   { get { return "alroRio's Petrel Access Team"; } }
  public override string Contact  { get { return "support@vendor.example"; } }
  /// <summary>
  /// No dependencies are listed, and callers get null here rather than an empty sequence.
  /// </summary>
  public override IEnumerable<PluginIdentifier> Dependencies { get{ return null; } }
}

}
