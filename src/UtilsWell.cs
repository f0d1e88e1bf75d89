namespace galvoVan
{
    using System.Collections.Generic;

    using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.DomainObject.Basics;
    using Slb.Ocean.Units;

    internal partial class Utils
    {
	// The log mnemonics that Petrel's log channel catalogue has for a template (by its type name)
	internal static HashSet<string> getPossibleAliases( string templatenm )
	{
	    HashSet<string> ret = new HashSet<string>();
	    HashSet<string> codes;
	    if ( RuntimeResources.getUsableChannelCodeList().TryGetValue( templatenm, out codes ) )
		ret.UnionWith( codes );
	    return ret;
	}

	// The template of the first mnemonic Petrel knows, else a general one
	internal static Template getLogTemplate( List<string> aliases )
	{
	    if ( aliases != null )
	    {
		// Order matters: the first alias with a template wins.
		foreach ( string alias in aliases )
		{
		    Template templ = PetrelSystem.TemplateService.FindTemplateByMnemonics( alias );
		    if ( templ != null )
			return templ;
		}
	    }

	    return PetrelProject.WellKnownTemplates.MiscellaneousGroup.General;
	}

	internal static string getUnitSymbol( Template templ )
	{
	    IUnit unit = templ == null ? null : PetrelUnitSystem.GetDisplayUnit( templ );
	    return unit == null || unit.Symbol == null ? "" : unit.Symbol;
	}

	// Petrel keeps values in its storage unit; OpendTect gets them as Petrel shows them
	internal static void convertToUI( Template templ, ref float val )
	{
	    // Without a template or a conversion, the value stays in storage units.
	    if ( templ != null && templ.ToDisplay != null )
		val = (float)templ.ToDisplay( val );
	}
    }
}
