/*
 * Builds a tree of project items and serializes it for the network. Each node holds an object, a
 * display name, a droid and type details. Each node is also the list of its own children, and add
 * creates a child and returns it so callers can nest further. getNetworkPacket flattens the tree
 * depth-first into one backquote-separated string and wraps it in a string packet.
 */
using System.Collections.Generic;
using System.Text;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Units;


namespace galvoVan
{
    internal class TreeInfo : List<TreeInfo>
    {
        internal object obj_;
        internal string name_;
        internal string droid_;
        internal bool is2d_;
        internal SubTypes subtype_;
        internal Utils.ZDomain.Type zdomtype_;
        internal IUnitMeasurement uom_;

        /// <summary>
        /// The name doubles as the stored object, so a label-only node has a string as obj_ and an
        /// empty droid.
        /// </summary>
        internal TreeInfo(string nm) : this(nm, nm) {}

        internal TreeInfo(object ob, string nm, string d = "", bool is2d = false, Utils.ZDomain.Type zdomtype = Utils.ZDomain.Type.NONE, IUnitMeasurement uom = null,
                         SubTypes subtype = SubTypes.NONE)
        {
            obj_ = ob;
            name_ = modifyName(nm);
            droid_ = d;
            is2d_ = is2d;
            zdomtype_ = zdomtype;
            subtype_ = subtype;
            uom_ = uom;
        }

        /// <summary>
        /// Takes the droid from the object; is2d_, subtype_ and uom_ keep their default values.
        /// </summary>
        internal TreeInfo(IIdentifiable id, string nm)
        {
            obj_ = id;
            name_ = modifyName(nm);
            zdomtype_ = Utils.ZDomain.Type.NONE;
            droid_ = id.Droid.ToString();
        }

        /// <summary>
        /// Only names starting with ! are changed, and then every ! becomes _. For example, !a!b
        /// gives _a_b, while a!b is kept as it is.
        /// </summary>
        internal string modifyName(string str)
        {
            string newnm = str;
            if (str.StartsWith("!"))
            {
                newnm = str.Replace("!", "_");
            }
            return newnm;
        }

        internal TreeInfo add(object ob, string nm, string d, bool is2d, Utils.ZDomain.Type zdomtype, IUnitMeasurement uom,
                            SubTypes subtype = SubTypes.NONE)
        {
            // The constructor runs modifyName again, and the second pass never changes the result.
            TreeInfo newobj = new TreeInfo(ob, modifyName(nm), d, is2d, zdomtype, uom, subtype);
            Add(newobj);
            return newobj;
        }

        internal TreeInfo add(IIdentifiable id, string nm, bool is2d = false, Utils.ZDomain.Type zdomtype = Utils.ZDomain.Type.NONE, IUnitMeasurement uom = null,
                            SubTypes subtype = SubTypes.NONE)
        {
            return add(id, nm, id.Droid.ToString(), is2d, zdomtype, uom, subtype);
        }

        /// <summary>
        /// Replaces backquotes with apostrophes so that a name cannot break the field separator.
        /// </summary>
        internal static string getBackquoteFree(string str)
        {
            string newstr = str;
            newstr = newstr.Replace('`', '\'');
            return newstr;
        }

        /// <summary>
        /// Appends this node's nine fields, then its children depth-first; the trailing child count
        /// lets a reader rebuild the tree. The fields are droid, type name, subtype, name, 2D as
        /// Y/N, z domain type, quoted unit symbol or NONE, Y when the z domain type is NONE, and
        /// count. The leading backquote is skipped only for the first node.
        /// </summary>
        private void addToString(StringBuilder bldr)
        {
            string is2dstr = is2d_ ? "Y" : "N";
            if (bldr.Length > 0)
                bldr.Append("`");

            string uomstr = uom_ == null ? "NONE" : "\"" + PetrelUnitSystem.GetDisplayUnit(uom_).Symbol + "\"";
            string zdomtypestr = zdomtype_ == Utils.ZDomain.Type.NONE ? "Y" : "N";

            bldr.Append(droid_).Append("`").Append(obj_.GetType().Name).Append("`").
                Append(Utils.nameOf(subtype_)).Append("`").Append(getBackquoteFree(name_)).
                Append("`").Append(is2dstr).Append("`").Append(zdomtype_.ToString()).Append("`").
                Append(uomstr).Append("`").Append(zdomtypestr).Append("`").Append(Count);

            foreach (TreeInfo info in this)
            {
                info.addToString(bldr);
            }
        }
        internal NetworkRequestPacket getNetworkPacket(int pktid)
        {
            StringBuilder bldr = new StringBuilder();
            addToString(bldr);
            string str = bldr.ToString();
            return NetworkRequestPacket.createStringPacket(pktid, str);
        }
    }
}
