/*
 * Builds a lookup from template type name to the set of log channel codes that map to it, drawn
 * from the Ocean log channel catalog. Only channels in the SLB namespace whose value type is
 * float-compatible are included. The lookup is built on the first request and cached for later
 * calls.
 */
namespace galvoVan
{
    using System;
    using System.Collections.Generic;
    using Slb.Ocean.Basics;
    using Slb.Ocean.Geometry;
    using Slb.Ocean.Core;
    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.Seismic;
    using Slb.Ocean.Petrel.Workflow;
    using System.Windows.Forms;

    public class RuntimeResources
    {
	static Dictionary<string, HashSet<string>> usabletemplatedict_ = new Dictionary<string, HashSet<string>>();

	public static Dictionary<string, HashSet<string>> getUsableChannelCodeList()
	{
	    // The dictionary is filled only while it is empty; if no channel qualifies, it stays empty
	    // and the scan runs again on the next call.
	    if ( usabletemplatedict_.Count == 0 )
	    {
		var lgc = CoreSystem.GetService<Slb.Ocean.Catalogs.ILogChannelCatalog>();
		foreach ( var channel in lgc.GetAllLogChannels() )
		{
		    if ( channel.Namespace != "SLB" )
			continue;

		    if ( ! typeof(float).IsAssignableFrom(channel.ValueType) )
			continue;

		    string code = channel.Code;
		    var template = PetrelSystem.TemplateService.FindTemplateByMnemonics( code );
		    var templatetype = template.TemplateType;
		    string templatename = templatetype.ToString();

		    // For a known template name the stored set is fetched, extended and stored back;
		    // otherwise a new set is made holding this code, and the HashSet drops duplicate
		    // codes.
		    if ( usabletemplatedict_.ContainsKey(templatename) )
		    {
			HashSet<string> templcodes = new HashSet<string>();
			usabletemplatedict_.TryGetValue(templatename,out templcodes);
			templcodes.Add( code );
			usabletemplatedict_[templatename] = templcodes;
		    }
		    else
		    {
			HashSet<string> templcodes = new HashSet<string>();
			templcodes.Add( code );
			usabletemplatedict_.Add( templatename, templcodes );
		    }
		}
	    }

	    return usabletemplatedict_;
	}
    }
}
