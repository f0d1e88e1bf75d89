namespace galvoVan
{
    using System;
    using Slb.Ocean.Core;

    // This class collects the display information for the module.
    internal class ModuleAppearance : IModuleAppearance
    {
        // A description of the module (for the about box).
        public string Description
        {
            get { return "This plugin serves to deliver direct access to Petrel data from within OpendTect."; }
        }

        // The Name attribute refers to an optional text containing the display name of a loaded plug-in
        public string DisplayName
        {
            // Reuses the constant from Module, so the shown name cannot drift from the module's
            // own name.
            get { return Module.cModuleName; }
        }

        // The Icon attribute refers to an optional image used to represent the module in certain menus.
        public string ImageResourceName
        {
            get { return null; }
        }

        // The Uri attribute contains the URI for the Module's homepage.
        public Uri ModuleUri
        {
            // Builds a new Uri object on every read, so two reads are equal in value but are
            // different instances.
            get { return new Uri("http://vendor.example"); }
        }
    }
}
