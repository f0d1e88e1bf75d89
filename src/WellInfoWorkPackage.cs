/*
 * Answers well information requests from a network client. doInit reads the request name and its
 * arguments into droids, then either replies at once or stores in worker_ one of the methods
 * below, which later builds the reply and sends it with putEndPacket. Each reply is a tree of
 * collections, a list of names, droid strings, a flag or well-head values. The workers share
 * welldroid_, subdroid_, droids_ and welldroids_ from doInit, and bh_, which they read after
 * calling getBorehole. Multi-well workers assign each entry of welldroids_ to welldroid_ in turn,
 * so bh_ is left holding the last well processed.
 */
#region imports

using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject.Well;

#endregion imports

namespace galvoVan
{
    class WellInfoWorkPackage : WellWorkPackage
    {
        /// <summary>
        /// Objects to match for GetSimilar. doInit reads them until the first argument that
        /// getDroid cannot read, so the list may be empty.
        /// </summary>
        internal List<Droid> droids_;
        /// <summary>
        /// Wells for the Common requests. A droid that getDroid cannot read is left out instead of
        /// failing init, so this may hold fewer wells than the count argument.
        /// </summary>
        internal List<Droid> welldroids_;
        protected override CommandType commandType() { return CommandType.INF; }
        internal WellInfoWorkPackage( DataAccessContext ct ) : base( ct ) {}
        /// <summary>
        /// Returns false when wellInit fails or a required droid cannot be read. Unknown requests
        /// return the result of notImplWorkFailure. Every other path returns true, either with
        /// worker_ set or, for Init, with the reply already sent.
        /// </summary>
        protected override bool doInit()
        {
            if ( !wellInit() )
                return false;

            if ( req_ == list_arg )
            {
                // Listing boreholes needs no droid. Listing logs or markers first needs the well
                // droid from the next argument.
                if ( objtyp_ == borehole_type_str )
                    worker_ = getWellList;
                else
                {
                    if ( !getDroid(nextArg(),out welldroid_,true) )
                        return false;
                    if ( objtyp_ == welllog_type_str || objtyp_ == dicwelllog_type_str )
                        worker_ = getLogList;
                    else if ( objtyp_ == marker_type_str )
                        worker_ = getMarkerList;
                }
            }
            else if ( req_ == info_arg )
            {
                if ( !getDroid(nextArg(),out welldroid_,true) )
                    return false;
                worker_ = getWellInfo;
            }
            else if ( req_ == "IsSubObj" )
            {
                if ( !getDroid(nextArg(),out welldroid_,true) )
                    return false;
                if ( !getDroid(nextArg(),out subdroid_,true) )
                    return false;
                worker_ = getWhetherSubObj;
            }
            else if ( req_ == "GetSimilar" )
            {
                if ( !getDroid(nextArg(),out welldroid_,true) )
                    return false;

                // The false third argument is used here, and the loop stops at the first failed
                // read, so every droid after the well is collected up to that point.
                droids_ = new List<Droid>();
                Droid d;
                while ( getDroid(nextArg(),out d,false) )
                    droids_.Add( d );
                worker_ = getSimilarDroids;
            }
            else if ( req_ == "Init" )
            {
                if ( !getDroid(nextArg(),out welldroid_,true) )
                    return false;
                // Init only checks that the well droid can be read and replies at once with an
                // empty filler. No worker_ is set.
                NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
                putEndPacket( filler );
            }
            else if ( req_.Contains("Common") )
            {
                // The first argument is the number of well droids that follow. For example,
                // arguments 3, A, B, C read three droids, and if B fails welldroids_ holds A and
                // C.
                int nr = nextArgAsInt();
                welldroids_ = new List<Droid>();
                Droid b;
                for ( int idx=0; idx<nr; idx++ )
                    if ( getDroid(nextArg(),out b,true) )
                        welldroids_.Add( b );

                if ( req_ == "CommonLogsForWells" )
                    worker_ = getCommonLogsForSelectedBoreHoles;
                else if ( req_ == "CommonMrkrForWells" )
                    worker_ = getCommonMrkrForSelectedBoreHoles;
                else if ( req_ == "CommonLogTree" )
                    worker_ = getCommonLogTreeForSelectedBoreHoles;
                else
                    worker_ = getCommonMarkerTreeForSelectedBoreHoles;
            }
            else
                return notImplWorkFailure( req_, objtyp_ );

            return true;
        }
        /// <summary>
        /// A null collection counts as having no subcollections, so callers can pass it unchecked.
        /// </summary>
        protected bool hasSubColls( BoreholeCollection coll )
        {
            return coll != null && coll.BoreholeCollectionCount > 0;
        }
        /// <summary>
        /// Adds a node for coll under treeinfo and recurses depth-first so subcollections nest
        /// under their parent's node. Boreholes are not added here; addBoreholes fills them in
        /// afterwards.
        /// </summary>
        protected void addBoreholeCollectionInfo( TreeInfo treeinfo, BoreholeCollection coll )
        {
            TreeInfo cinf = treeinfo.add( coll, coll.Name );
            if ( hasSubColls(coll) )
                foreach ( BoreholeCollection subcoll in coll.BoreholeCollections )
                    addBoreholeCollectionInfo( cinf, subcoll );
        }
        /// <summary>
        /// For each node whose object is a BoreholeCollection, adds its boreholes as leaves in the
        /// depth domain, then recurses into every child. The new borehole leaves are also visited,
        /// but they are not collections, so they add nothing.
        /// </summary>
        internal void addBoreholes( TreeInfo treeinfo )
        {
            BoreholeCollection coll = treeinfo.obj_ as BoreholeCollection;
            if ( coll != null && coll.Count > 0 )
            {
                foreach ( Borehole bh in coll )
                    treeinfo.add( bh, bh.Name, false, Utils.ZDomain.Type.DEPTH );
            }

            foreach ( TreeInfo subinfo in treeinfo )
                addBoreholes( subinfo );
        }

        /// <summary>
        /// Flattens coll and its subcollections in pre-order, parent before children, appending to
        /// colls.
        /// </summary>
        protected void getAllLogCollections( List<LogCollection> colls, LogCollection coll )
        {
            colls.Add( coll );
            if ( coll.LogCollectionCount > 0 )
                foreach ( LogCollection subcoll in coll.LogCollections )
                    getAllLogCollections( colls, subcoll );
        }

        /// <summary>
        /// Collections with neither logs nor subcollections get no node. A collection holding only
        /// empty subcollections still gets its own node, because nrsubcolls is above zero even
        /// though its children are skipped.
        /// </summary>
        internal void addWellLogs( TreeInfo treeinfo, LogCollection coll )
        {
            int nrlogs = coll.WellLogCount + coll.DictionaryWellLogCount;
            int nrsubcolls = coll.LogCollectionCount;
            if ( coll == null || (nrlogs < 1 && nrsubcolls < 1) )
                return;

            TreeInfo cinf = treeinfo.add( coll, coll.Name );

            if ( nrlogs > 0 )
            {
                foreach ( WellLog log in coll.WellLogs )
                    cinf.add( log, log.Name, false, Utils.ZDomain.Type.DEPTH );

                foreach ( DictionaryWellLog diclog in coll.DictionaryWellLogs )
                    cinf.add( diclog, diclog.Name, false, Utils.ZDomain.Type.DEPTH );
            }

            if ( nrsubcolls > 0 )
                foreach ( LogCollection subcoll in coll.LogCollections )
                    addWellLogs( cinf, subcoll );
        }

        /// <summary>
        /// Keeps the items of l1 that also occur in l2, in l1's order. Duplicates in l1 are kept.
        /// </summary>
        internal List<string> getIntersection(
                            List<string> l1, List<string> l2 )
        {
            List<string> uniques = new List<string>();
            foreach ( string itm in l1 )
                if ( l2.Contains(itm) )
                    uniques.Add(itm);
            return uniques;
        }

        /// <summary>
        /// Folds the pairwise intersection over all lists. For example, [a,b,c], [b,c] and [c,d]
        /// give [b,c] and then [c]. An empty input gives an empty list. A single list is returned
        /// as the same instance.
        /// </summary>
        internal List<string> getIntersection(List<List<string>> lists)
        {
            List<string> uniques = lists.Count > 0 ? lists[0] : new List<string>();
            for (int idx=1; idx<lists.Count; idx++)
                uniques = getIntersection(uniques,lists[idx]);
            return uniques;
        }

        /// <summary>
        /// Builds one list of unique log names per well, covering plain and dictionary logs in
        /// every nested collection, then intersects the lists. Returns null when no Common request
        /// set welldroids_.
        /// </summary>
        internal List<string> getCommonLogsNamesForDroids()
        {
            if (welldroids_ == null)
                return null;

            List<List<string>> lognameslists = new List<List<string>>();
            foreach ( Droid welldroid in welldroids_ )
            {
                welldroid_ = welldroid;
                getBorehole();
                // Wells that do not resolve are skipped and contribute no list, so they do not
                // empty the intersection.
                if ( bh_ == null)
                    continue;

                List<string> lognames = new List<string>();
                List<LogCollection> logcolls = new List<LogCollection>();
                getAllLogCollections( logcolls, bh_.LogCollection );

                foreach (LogCollection logcoll in logcolls)
                {
                    foreach ( WellLog log in logcoll.WellLogs )
                    {
                        string lognm = log.Name;
                        if ( !lognames.Contains(lognm))
                            lognames.Add( lognm);
                    }
                    foreach ( DictionaryWellLog dicwlog in logcoll.DictionaryWellLogs )
                    {
                        string dicwlognm = dicwlog.Name;
                        if ( !lognames.Contains(dicwlognm))
                            lognames.Add( dicwlognm);
                    }
                }

                // A well with no logs is also left out of the intersection rather than forcing an
                // empty result.
                if (lognames.Count != 0)
                    lognameslists.Add( lognames);
            }

            if (lognameslists.Count == 1)
                return lognameslists[0];

            return getIntersection( lognameslists );
        }

        /// <summary>
        /// Builds the subtree for coll with only the logs named in lognms. The borehole's root log
        /// collection is shown as a node for the borehole itself, carrying its droid string.
        /// Subcollection nodes are still added when none of their logs match.
        /// </summary>
        internal void addCommonWellLogs(ref TreeInfo treeinfo,
                    LogCollection coll, List<string> lognms )
        {
            int nrlogs = coll.WellLogCount + coll.DictionaryWellLogCount;
            int nrsubcolls = coll.LogCollectionCount;
            if ( coll == null || (nrlogs < 1 && nrsubcolls < 1) )
                return;

            // Comparing against bh_.LogCollection tells the top-level call apart from the
            // recursive ones, which pass their own cinf by ref.
            TreeInfo cinf = coll == bh_.LogCollection ? new TreeInfo( bh_, bh_.Name, bh_.Droid.ToString() )
                                                      : new TreeInfo( coll, coll.Name );

            if ( nrlogs > 0 )
            {
                foreach ( WellLog log in coll.WellLogs )
                    if ( lognms.Contains(log.Name) )
                        cinf.add( log, log.Name, false, Utils.ZDomain.Type.DEPTH );

                foreach ( DictionaryWellLog dicwlog in coll.DictionaryWellLogs )
                    if ( lognms.Contains(dicwlog.Name) )
                        cinf.add( dicwlog, dicwlog.Name, false, Utils.ZDomain.Type.DEPTH );
            }

            if ( nrsubcolls > 0 )
                foreach ( LogCollection subcoll in coll.LogCollections )
                    addCommonWellLogs( ref cinf, subcoll, lognms );

            // When the caller's tree is null, the new node becomes the tree. Otherwise it is
            // appended as a child.
            if (treeinfo == null)
                treeinfo = cinf;
            else
                treeinfo.Add(  cinf );
        }

        /// <summary>
        /// Returns null when no common names exist. Otherwise returns a WellLogs root with one
        /// borehole subtree per well in welldroids_.
        /// </summary>
        internal TreeInfo getCommonLogsForSelectedBoreHolesTreeInfo()
        {
            List<string> lognames = getCommonLogsNamesForDroids();
            if (lognames == null || lognames.Count == 0)
                return null;

            TreeInfo treeinfo = new TreeInfo( "WellLogs" );
            foreach ( Droid welldroid in welldroids_ )
            {
                welldroid_ = welldroid;
                getBorehole();
                addCommonWellLogs( ref treeinfo, bh_.LogCollection, lognames );
            }
            return treeinfo;
        }

        /// <summary>
        /// Replies with the common log names as a string array under the request id.
        /// </summary>
        internal void getCommonLogsForSelectedBoreHoles()
        {
            NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
            filler.add( this.getCommonLogsNamesForDroids().ToArray() );
            NetworkRequestPacket pkt = filler.get(reqid_);
            putEndPacket(pkt);
        }

        /// <summary>
        /// Same scheme as getCommonLogsNamesForDroids, applied to marker names from markerName
        /// across all marker collections of each well.
        /// </summary>
        internal List<string> getCommonMarkersNamesForDroids()
        {
            if (welldroids_ == null)
                return null;

            List<List<string>> mrkerslists = new List<List<string>>();
            foreach ( Droid welldroid in welldroids_ )
            {
                welldroid_ = welldroid;
                getBorehole();
                if ( bh_ == null)
                    continue;

                List<string> mrkers = new List<string>();
                foreach ( Marker mrker in getAllMarkersForBorehole() )
                {
                    string mrkername = markerName( mrker );
                    if ( !mrkers.Contains(mrkername))
                        mrkers.Add( mrkername );
                }
                if (mrkers.Count != 0)
                    mrkerslists.Add( mrkers);
            }

            if (mrkerslists.Count == 1)
                return mrkerslists[0];

            return getIntersection( mrkerslists );
        }

        internal void getCommonMrkrForSelectedBoreHoles()
        {
            NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
            filler.add( this.getCommonMarkersNamesForDroids().ToArray() );
            NetworkRequestPacket pkt = filler.get(reqid_);
            putEndPacket(pkt);
        }

        /// <summary>
        /// Sends the common log tree, which may be null when the wells share no log name.
        /// </summary>
        internal void getCommonLogTreeForSelectedBoreHoles()
        {
            putEndPacket( getCommonLogsForSelectedBoreHolesTreeInfo() );
        }

        /// <summary>
        /// Appends to treeinfo a borehole node for bh_ holding only those marker collections that
        /// contain at least one marker whose name is in mrkrnms. The borehole node is added even
        /// when no collection matches.
        /// </summary>
        internal void addCommonWellMarkers(ref TreeInfo treeinfo, List<string> mrkrnms )
        {
            TreeInfo minf = new TreeInfo( bh_, bh_.Name, bh_.Droid.ToString() );

            IEnumerable<MarkerCollection> markercolls = wellroot_.MarkerCollections;
            if ( markercolls != null )
            {
                foreach ( MarkerCollection mc in markercolls )
                {
                    TreeInfo cinf = new TreeInfo( mc, mc.Name );
                    if ( bh_.GetMarkerCount(mc) >= 1 )
                    {
                        foreach ( Marker mrker in bh_.GetMarkers(mc) )
                        {
                            string mrkername = markerName(mrker);
                            if ( mrkrnms.Contains(mrkername) )
                                cinf.Add( new TreeInfo(mrker, markerName(mrker)) );
                        }
                        if ( cinf.Count > 0 )
                            minf.Add( cinf );
                    }
                }
            }

            if (treeinfo == null)
                treeinfo = minf;
            else
                treeinfo.Add( minf );
        }

        internal TreeInfo getCommonMarkersForSelectedBoreHolesTreeInfo()
        {
            List<string> mrkrnms = getCommonMarkersNamesForDroids();
            // bh_ here is the last well resolved while the names were gathered. So a trailing
            // unresolved well makes this return null even when names were found.
            if (mrkrnms == null || mrkrnms.Count == 0 || bh_ == null)
                return null;

            TreeInfo treeinfo = new TreeInfo( "Markers" );
            foreach ( Droid welldroid in welldroids_ )
            {
                welldroid_ = welldroid;
                getBorehole();
                addCommonWellMarkers( ref treeinfo, mrkrnms );
            }
            return treeinfo;
        }

        /// <summary>
        /// Sends the common marker tree, or null when no tree was built.
        /// </summary>
        internal void getCommonMarkerTreeForSelectedBoreHoles()
        {
            putEndPacket( getCommonMarkersForSelectedBoreHolesTreeInfo() );
        }

        /// <summary>
        /// Combines the root's main borehole collection with loose borehole collections found by
        /// PrjInfoWorkPackage. When neither exists, a single placeholder node labelled None is
        /// returned.
        /// </summary>
        internal TreeInfo getBoreholeCollectionTreeInfo()
        {
            BoreholeCollection misccoll = wellroot_.HasBoreholeCollection
                                        ? wellroot_.BoreholeCollection : null;
            TreeInfo loosebhtrees = PrjInfoWorkPackage
                .findLooseObjsOfType( typeof(BoreholeCollection), null );
            if ( loosebhtrees != null && misccoll != null )
            {
                // The main collection is also removed from the loose list by droid string so it is
                // not listed twice. If nothing else remains, the loose list counts as absent.
                string iddroidstr = misccoll.Droid.ToString();
                loosebhtrees.RemoveAll( itm => itm.droid_ == iddroidstr );
                if ( loosebhtrees.Count < 1 )
                    loosebhtrees = null;
            }

            if ( misccoll == null && loosebhtrees == null )
                return new TreeInfo( "Well Data", "<None>", "", false,
                        Utils.ZDomain.Type.NONE, null, SubTypes.NONE );

            if ( misccoll == null )
                return loosebhtrees;

            TreeInfo bhctreeinfo = new TreeInfo( wellroot_, "Wells" );
            addBoreholeCollectionInfo( bhctreeinfo, misccoll );
            // When the Wells root holds a single child, that child replaces it, dropping a wrapper
            // level.
            if ( bhctreeinfo.Count == 1 )
                bhctreeinfo = bhctreeinfo[0];

            // With loose collections present, the main tree is appended under the loose root.
            // Otherwise the main tree is returned alone.
            TreeInfo ret = loosebhtrees == null ? bhctreeinfo : loosebhtrees;
            if ( ret != bhctreeinfo )
                ret.Add( bhctreeinfo );

            return ret;
        }

        /// <summary>
        /// Builds the collection hierarchy first, then fills in the borehole leaves, so
        /// addBoreholes always sees complete collection nodes.
        /// </summary>
        internal TreeInfo getWellTreeInfo()
        {
            TreeInfo bhctreeinfo = getBoreholeCollectionTreeInfo();
            addBoreholes( bhctreeinfo );
            return bhctreeinfo;
        }

        /// <summary>
        /// Returns null when bh_ is not set. Otherwise returns a borehole node with its nested log
        /// collection tree.
        /// </summary>
        internal TreeInfo getWellLogTreeInfo()
        {
            if ( bh_ == null )
                return null;

            TreeInfo treeinfo = new TreeInfo( bh_, bh_.Name, bh_.Droid.ToString() );
            addWellLogs( treeinfo, bh_.LogCollection );
            return treeinfo;
        }

        /// <summary>
        /// Only marker collections holding at least one marker for bh_ are added. A null collection
        /// set yields just the borehole node.
        /// </summary>
        internal TreeInfo getMarkerTreeInfo()
        {
            if ( bh_ == null )
                return null;

            TreeInfo treeinfo = new TreeInfo( bh_, bh_.Name, bh_.Droid.ToString() );
            IEnumerable<MarkerCollection> markercolls = wellroot_.MarkerCollections;
            if ( markercolls == null )
                return treeinfo;

            foreach ( MarkerCollection mc in markercolls )
            {
                TreeInfo cinf = new TreeInfo( mc, mc.Name );
                if ( bh_.GetMarkerCount(mc) >= 1 )
                {
                    treeinfo.Add( cinf );
                    foreach ( Marker mrker in bh_.GetMarkers(mc) )
                        cinf.Add( new TreeInfo(mrker, markerName(mrker)) );
                }
            }

            return treeinfo;
        }

        internal void getWellList()
        { putEndPacket( getWellTreeInfo() ); }
        /// <summary>
        /// Sends nothing when getBorehole reports failure.
        /// </summary>
        internal void getLogList()
        {
            if ( getBorehole() )
                putEndPacket( getWellLogTreeInfo() );
        }
        internal void getMarkerList()
        {
            if ( getBorehole() )
                putEndPacket( getMarkerTreeInfo() );
        }

        /// <summary>
        /// The reply holds, in order: well-head X, well-head Y, total depth, the reference level
        /// from refLevel, and the UWI string. Total depth is always the undefined value
        /// Utils.Num.udf.
        /// </summary>
        internal void getWellInfo()
        {
            if ( !getBorehole() )
               return;

            float zscl = refLevel();
            float td = Utils.Num.udf;
            NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
            filler.add( bh_.WellHead.X ).add( bh_.WellHead.Y );
            filler.add(td).add(zscl);
            filler.add( bh_.UWI, true );
            putEndPacket( filler );
        }

        /// <summary>
        /// Replies with one flag telling whether subdroid_ belongs to bh_. Sends nothing when
        /// either droid cannot be resolved.
        /// </summary>
        internal void getWhetherSubObj()
        {
            if ( !getBorehole() )
                return;

            IIdentifiable objiif = getIIdentifiable( subdroid_ );
            if ( objiif == null )
               return;

            bool isok = false;
            if ( Utils.isTypeMatch(objiif,marker_type_str) )
            {
                Marker mrker = objiif as Marker;
                isok = mrker != null && mrker.Borehole == bh_;
            }
            else
            {
                WellLog wlog = objiif as WellLog;
                isok = wlog != null && wlog.Borehole == bh_;
            }

            NetworkRequestPacket.SimpleFiller filler = new NetworkRequestPacket.SimpleFiller();
            filler.add( isok );
            putEndPacket( filler );
        }

        /// <summary>
        /// Replies with one string per resolvable droid in droids_: the droid of a similar marker
        /// or well log in bh_, or an empty string. Unresolvable droids add no entry, so the list
        /// can be shorter than droids_.
        /// </summary>
        internal void getSimilarDroids()
        {
            if ( !getBorehole() )
                return;

            List<string> uwis = new List<string>();
            for ( int idx=0; idx<droids_.Count; idx++ )
            {
                IIdentifiable obj = getIIdentifiable( droids_[idx] );
                if ( obj == null )
                    continue;

                Marker mrker = obj as Marker;
                WellLog wlog = obj as WellLog;
                string uid = null;
                if ( mrker != null )
                    uid = getSimilarMarker( mrker );
                else if ( wlog != null )
                    uid = getSimilarWellLog( wlog );

                uwis.Add(uid == null ? "" : uid );
            }

            putStringListPkt( uwis );
        }

        /// <summary>
        /// Gathers every marker of bh_ across all marker collections of the well root. Returns an
        /// empty list when the root has none.
        /// </summary>
        protected List<Marker> getAllMarkersForBorehole()
        {
            List<Marker> markers = new List<Marker>();
            IEnumerable<MarkerCollection> markercolls = wellroot_.MarkerCollections;
            if ( markercolls == null )
                return markers;

            foreach ( MarkerCollection mc in markercolls )
            {
                if ( bh_.GetMarkerCount(mc) > 0 )
                {
                    foreach ( Marker mrker in bh_.GetMarkers(mc) )
                        markers.Add( mrker );
                }
            }
            return markers;
        }

        /// <summary>
        /// Makes two passes over the borehole's markers. Pass 0 only considers markers whose
        /// collection name equals the input marker's collection name. Pass 1 accepts any
        /// collection. For example, with the input marker in collection A, a same-named marker in A
        /// wins over one in B. Returns null when neither pass finds a name match.
        /// </summary>
        protected string getSimilarMarker( Marker inpmrkr )
        {
            MarkerCollection inpmc = inpmrkr.MarkerCollection;
            List<Marker> allmrkers = getAllMarkersForBorehole();

            // First try in same collections
            for ( int isstage1=0; isstage1<2; isstage1++ )
            {
                for ( int idx=0; idx<allmrkers.Count; idx++ )
                {
                    Marker mrker = allmrkers[idx];
                    if ( isstage1 == 0 &&
                       (mrker.MarkerCollection == null ||
                       inpmc == null || mrker.MarkerCollection.Name != inpmc.Name) )
                        continue;

                    if ( markerName(mrker) == markerName(inpmrkr) )
                        return mrker.Droid.ToString();
                }
            }

            // Nothing found, so no match
            return null;
        }

        /// <summary>
        /// Returns the droid string of the first plain WellLog named nm in lcoll, ignoring
        /// subcollections and dictionary logs. Returns an empty string when there is no match or
        /// lcoll is null.
        /// </summary>
        protected string getWellLogWithName( LogCollection lcoll, string nm )
        {
            WellLog curvefound = null;
            if ( lcoll != null && lcoll.WellLogCount > 0 )
            {
                foreach ( WellLog log in lcoll.WellLogs )
                {
                    if ( log.Name == nm )
                    {
                        curvefound = log;
                        break;
                    }
                }
            }

            return curvefound == null ? "" : curvefound.Droid.ToString();
        }

        /// <summary>
        /// Searches the borehole's flattened log collections first for a collection named like the
        /// input log's, then falls back to any collection. The first log found with the same name
        /// wins. When nothing matches, the result is empty, and getSimilarDroids sends that as an
        /// empty entry.
        /// </summary>
        protected string getSimilarWellLog( WellLog inpwlog )
        {
            List<LogCollection> colls = new List<LogCollection>();
            getAllLogCollections( colls, bh_.LogCollection );

            string curvenm = null;
            string inpcollnm = inpwlog.LogCollection.Name;

            foreach ( LogCollection lc in colls ) // Firstly in same collection
            {
                if ( lc.Name == inpcollnm )
                   curvenm = getWellLogWithName( lc, inpwlog.Name );
                if ( !string.IsNullOrEmpty(curvenm) )
                   break;
            }

            if ( string.IsNullOrEmpty(curvenm) ) // Nothing found in same collection
            {
                foreach ( LogCollection lc in colls )
                {
                   curvenm = getWellLogWithName( lc, inpwlog.Name );
                   if ( !string.IsNullOrEmpty(curvenm) )
                      break;
                }
            }

            return curvenm;
        }
    }
}
