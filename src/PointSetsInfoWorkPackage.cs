/*
 * Answers information requests about the point sets or polyline sets in the current Petrel
 * project. doInit first runs pointSetInit, then picks a worker from the request argument. For a
 * list request, getPointSetList builds a tree of every matching set and sends it as one end
 * packet. For an info request, getPointSetInterpretationInfo resolves the object from the droid
 * read during init and returns its Z-domain and its count of point sets or polylines. The tree is
 * built by walking loose objects, the seismic root and the seismic project's collections.
 * isPointsSet decides throughout whether point sets or polyline sets are listed, and polyline sets
 * of fault-stick type are never added.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace galvoVan
{
    class PointSetsInfoWorkPackage : PointSetsWorkPackage
    {
        protected bool is2d_;

        protected override CommandType commandType()
        {
            return CommandType.INF;
        }
        internal PointSetsInfoWorkPackage( DataAccessContext ct ) : base(ct)
        {
        }

        protected override bool doInit()
        {
            if ( !pointSetInit() )
                return false;

            // A list request needs no further argument: the worker builds the whole tree from the
            // fields that pointSetInit filled.
            if ( req_ == list_arg )
                worker_ = new WorkPackage.Worker( getPointSetList );
            else if ( req_ == info_arg )
            {
                // An info request reads the object's droid from the next argument into droid_. If
                // that read fails, init fails and no worker is set.
                if ( !getDroid( nextArg(), out droid_, true ) )
                    return false;

                worker_ = new WorkPackage.Worker( getPointSetInterpretationInfo );
            }

            return true;
        }

        internal void getPointSetList()
        {
            putEndPacket( getTreeInfoOfAllPointSet() );
        }

        internal void getPointSetInterpretationInfo()
        {
            bool islast = false;
            // When no further incoming packet is queued, the reply is flagged as the last one.
            if ( getNextIncomingPacket() == null )
                islast = true;

            // getBasicInfo resolves droid_ to the set and fills zdomtype_ and totalnr_. If the
            // lookup fails, this method returns without sending anything.
            if ( !getBasicInfo() )
                return;

            // The reply holds the Z-domain as an int, then the count. A point set gives a count of
            // 1; a polyline set with 3 polylines gives 3.
            int intpdomval = (int)zdomtype_;

            // The buffer is sized for exactly the two ints, written below in the same order.
            NetworkRequestPacket.RawFiller ret = new NetworkRequestPacket.RawFiller(
                 NetworkRequestPacket.RawFiller.sizeFor( intpdomval ) +
                 NetworkRequestPacket.RawFiller.sizeFor( totalnr_ ) );
            int ptr = ret.startPos();

            ret.putAt( ref ptr, intpdomval );
            ret.putAt( ref ptr, totalnr_ );

            putPacket( ret, islast );
        }

        /// <summary>
        /// Turns each interpretation collection into a child node of ti and recurses into its
        /// sub-collections. A null input or a null ti adds nothing. Each node is added to ti even
        /// when it ends up empty.
        /// </summary>
        internal void addTreeInfo( TreeInfo ti, IEnumerable<InterpretationCollection> intcolls )
        {
            if ( intcolls == null || ti == null )
                return;
            TreeInfo intpcolls = null;
            foreach ( InterpretationCollection e in intcolls )
            {
                intpcolls = new TreeInfo( e, e.Name );

                // The collection's own sets are listed only when its sub-collection list is
                // non-null and it holds at least one point or polyline set.
                if ( e.InterpretationCollections != null )
                {
                    if ( e.PointSetCount > 0 || e.PolylineSetCount > 0 )
                    {
                        // Point sets are tagged POINTS; polyline sets take their subtype from
                        // their polyline type, and fault stick sets are skipped.
                        if ( isPointsSet() )
                        {
                            foreach ( var ptset in e.PointSets )
                            {
                                intpcolls.add( ptset, ptset.Name, false,
                                    Utils.ZDomain.getType( ptset.Domain ), ptset.Domain.UnitMeasurement,
                                    SubTypes.POINTS );
                            }
                        }
                        else
                        {
                            foreach ( var plset in e.PolylineSets )
                            {
                                if ( plset.Type != Slb.Ocean.Petrel.DomainObject.Shapes.PolylineType.FaultStickSet )
                                {
                                    intpcolls.add( plset, plset.Name, false,
                                        Utils.ZDomain.getType( plset.Domain ), plset.Domain.UnitMeasurement,
                                        Utils.subTypeOf(plset.Type) );
                                }
                            }
                        }
                    }
                }

                // Child collections become nested nodes under this collection's node, not under
                // ti.
                if ( e.InterpretationCollectionCount > 0 )
                    addTreeInfo( intpcolls, e.InterpretationCollections );

                // The node was just constructed, so it is non-null here and is added whether or
                // not it has any children.
                if ( intpcolls != null )
                    ti.Add( intpcolls );
            }
        }

        /// <summary>
        /// Same walk as the interpretation-collection overload, over seismic collections, except
        /// that only nodes whose Count is positive are attached.
        /// </summary>
        internal void addTreeInfo( TreeInfo ti, IEnumerable<SeismicCollection> intcolls )
        {
            if ( intcolls == null || ti == null )
                return;
            TreeInfo seiscolls = null;
            foreach ( SeismicCollection e in intcolls )
            {
                seiscolls = new TreeInfo( e, e.Name );

                if ( e.SeismicCollections != null )
                {
                    if ( e.PointSetCount > 0 || e.PolylineSetCount > 0 )
                    {
                        if ( isPointsSet() )
                        {
                            foreach ( var ptset in e.PointSets )
                            {
                                seiscolls.add( ptset, ptset.Name, false,
                                    Utils.ZDomain.getType( ptset.Domain ), ptset.Domain.UnitMeasurement,
                                    SubTypes.POINTS );
                            }
                        }
                        else
                        {
                            foreach ( var plset in e.PolylineSets )
                            {
                                if ( plset.Type != Slb.Ocean.Petrel.DomainObject.Shapes.PolylineType.FaultStickSet )
                                {
                                    seiscolls.add( plset, plset.Name, false,
                                        Utils.ZDomain.getType( plset.Domain ), plset.Domain.UnitMeasurement,
                                        Utils.subTypeOf( plset.Type ) );
                                }
                            }
                        }
                    }
                }

                if ( e.SeismicCollectionCount > 0 )
                    addTreeInfo( seiscolls, e.SeismicCollections );

                // Requiring a positive Count prunes branches that hold no listed sets and no
                // non-empty sub-collections.
                if ( seiscolls != null && seiscolls.Count > 0 )
                    ti.Add( seiscolls );
            }
        }

        /// <summary>
        /// Same walk over survey collections. As with interpretation collections, every node is
        /// attached even when empty.
        /// </summary>
        internal void addTreeInfo( TreeInfo ti, IEnumerable<SurveyCollection> intcolls )
        {
            if ( intcolls == null || ti == null )
                return;
            TreeInfo sucolls = null;
            foreach ( SurveyCollection e in intcolls )
            {
                sucolls = new TreeInfo( e, e.Name );
                
                if ( e.SurveyCollections != null )
                {
                    if ( e.PointSetCount > 0 || e.PolylineSetCount > 0 )
                    {
                        if ( isPointsSet() )
                        {
                            foreach ( var ptset in e.PointSets )
                            {
                                sucolls.add( ptset, ptset.Name, false,
                                    Utils.ZDomain.getType( ptset.Domain ), ptset.Domain.UnitMeasurement,
                                    SubTypes.POINTS );
                            }
                        }
                        else
                        {
                            foreach ( var plset in e.PolylineSets )
                            {
                                if ( plset.Type != Slb.Ocean.Petrel.DomainObject.Shapes.PolylineType.FaultStickSet )
                                {
                                    sucolls.add( plset, plset.Name, false,
                                        Utils.ZDomain.getType( plset.Domain ), plset.Domain.UnitMeasurement,
                                        Utils.subTypeOf( plset.Type ) );
                                }
                            }
                        }
                    }
                }

                if ( e.SurveyCollectionCount > 0 )
                    addTreeInfo( sucolls, e.SurveyCollections );

                if ( sucolls != null )
                    ti.Add( sucolls );
            }
        }

        /// <summary>
        /// Builds a node for the seismic project holding its interpretation and survey collection
        /// trees, then adds loose objects. Returns null when init found no seismic project.
        /// </summary>
        internal TreeInfo getInterpCollPointSetTreeInfo()
        {
            if ( seisproj_ == null )
                return null;

            TreeInfo coll = new TreeInfo( seisproj_, seisproj_.Name );

            addTreeInfo( coll, seisproj_.InterpretationCollections );
            addTreeInfo( coll, seisproj_.SurveyCollections ); 

            // Loose objects of the seismic root's runtime type are added only when the search
            // finds at least one.
            TreeInfo seisroot = PrjInfoWorkPackage.findLooseObjsOfType( seisroot_.GetType(), null );
            if ( seisroot != null && seisroot.Count > 0 )
                coll.Add( seisroot );

            TreeInfo survcolls = PrjInfoWorkPackage.findLooseObjsOfType( 
                typeof(SurveyCollection), null );
            TreeInfo seiscolls = PrjInfoWorkPackage.findLooseObjsOfType(
                typeof(SeismicCollection), null );
            TreeInfo interpcolls = PrjInfoWorkPackage.findLooseObjsOfType(
                typeof(InterpretationCollection), null );
            // Only the first non-empty group among loose survey, seismic and interpretation
            // collections is added, checked in that order.
            if ( survcolls != null && survcolls.Count > 0 )
                coll.Add( survcolls );
            else if ( seiscolls != null && seiscolls.Count > 0 )
                coll.Add( seiscolls );
            else if ( interpcolls != null && interpcolls.Count > 0 )
                coll.Add( interpcolls );
            return coll;
        }

        /// <summary>
        /// Builds a node for the seismic root that holds its interpretation collection tree and any
        /// loose objects of the root's type.
        /// </summary>
        internal TreeInfo getSeisRootPointSetTreeInfo()
        {
            if ( seisroot_ == null )
                return null;

            TreeInfo coll = new TreeInfo( (object)seisroot_, "PointSets from Seismic root" );

            addTreeInfo( coll, seisroot_.InterpretationCollections );

            TreeInfo seisroot = PrjInfoWorkPackage.findLooseObjsOfType( seisroot_.GetType(), null );
            if ( seisroot != null && seisroot.Count > 0 )
                coll.Add( seisroot );

            return coll;
        }

        internal TreeInfo getPointSetFromSurveyCollectionTreeInfo()
        {
            if ( surveycoll_ == null )
                return null;

            // Nothing is added to this node here, so it is returned only if its constructor alone
            // gives it a positive Count; otherwise the result is null.
            TreeInfo coll = new TreeInfo( (object)surveycoll_, "PointSets from Survey Collection");
            if ( coll.Count < 1 )
                return null;

            return coll;
        }


        internal TreeInfo getPointSetFromSeismicCollectionTreeInfo()
        {
            if ( collection_ == null )
                return null;

            // Same pattern for the collection resolved into collection_: the node is returned only
            // when its Count is positive after construction.
            TreeInfo coll = new TreeInfo( (object)collection_, "PointSets from Seismic root" );

            if ( coll.Count < 1 )
                return null;

            return coll;
        }

        /// <summary>
        /// Static: needs only the current project. Lists the polyline sets found at root level,
        /// then recurses through every project collection, and returns null when nothing was added.
        /// </summary>
        internal static TreeInfo getLoosePolylineSetTreeInfo()
        {
            Slb.Ocean.Petrel.DomainObject.Project proj = PrjInfoWorkPackage.currentProject();
            if ( proj == null )
                return null;

            TreeInfo coll = new TreeInfo( (object)proj, proj.Name );

            List<Slb.Ocean.Core.IIdentifiable> rootobjs = Utils.getRootObjectsOfType( typeof( Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet ) );
            if ( rootobjs.Count > 0 )
            {
                foreach ( IIdentifiable oi in rootobjs )
                {
                    Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet polyset = oi as Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet;
                    if ( polyset.Type != Slb.Ocean.Petrel.DomainObject.Shapes.PolylineType.FaultStickSet )
                    {
                        coll.add( polyset, polyset.Name, false,
                            Utils.ZDomain.getType( polyset.Domain ), polyset.Domain.UnitMeasurement,
                            Utils.subTypeOf( polyset.Type ) );
                    }
                }
            }

            // Each top-level collection contributes a subtree only when it contains a qualifying
            // polyline set somewhere below.
            foreach ( Slb.Ocean.Petrel.DomainObject.Collection c in proj.Collections )
            {
                TreeInfo ti = getPolylineSetCollInfo( c );
                if ( ti != null )
                    coll.Add( ti );
            }

            if ( coll.Count <= 0 )
                return null;
            return coll;
        }

        /// <summary>
        /// Recursively lists the polyline sets directly in coll, then its sub-collections. Returns
        /// null for any subtree with nothing to show, so empty branches never reach the caller.
        /// </summary>
        internal static TreeInfo getPolylineSetCollInfo( Slb.Ocean.Petrel.DomainObject.Collection coll )
        {
            TreeInfo pcoll = new TreeInfo( coll, coll.Name );

            System.Type wantedtype = typeof( Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet );

            foreach ( Slb.Ocean.Data.Hosting.IDomainObject o in coll )
            {
                // The exact-type comparison admits only objects whose runtime type is PolylineSet
                // itself, not derived types.
                if ( o.GetType() == wantedtype && o is Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet )
                {
                    Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet polyset = o as Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet;
                    if ( polyset.Type != Slb.Ocean.Petrel.DomainObject.Shapes.PolylineType.FaultStickSet )
                    {
                        pcoll.add( polyset, polyset.Name, false,
                            Utils.ZDomain.getType( polyset.Domain ), polyset.Domain.UnitMeasurement,
                            Utils.subTypeOf( polyset.Type ) );
                    }
                }
            }

            foreach ( Slb.Ocean.Petrel.DomainObject.Collection c in coll.Collections )
            {
                TreeInfo ti = getPolylineSetCollInfo( c );
                if ( ti != null )
                    pcoll.Add( ti );
            }

            if ( pcoll.Count <= 0 )
                return null;
            return pcoll;
        }

        /// <summary>
        /// Assembles the reply tree. The starting node holds loose point sets, or the loose
        /// polyline tree. For point sets, the survey-collection and seismic-collection nodes are
        /// added next. The seismic-root and seismic-project trees are then attached. When the
        /// starting node is null, the first non-null later node takes its place as root and the
        /// rest go under it.
        /// </summary>
        internal TreeInfo getTreeInfoOfAllPointSet()
        {
            TreeInfo pscoll = null;
            if ( isPointsSet() )
                pscoll = PrjInfoWorkPackage.findLooseObjsOfType( typeof( Slb.Ocean.Petrel.DomainObject.Shapes.PointSet ), null );
            else
                pscoll = getLoosePolylineSetTreeInfo();

            TreeInfo seisrootpscoll = getSeisRootPointSetTreeInfo();
            TreeInfo intpcolps = getInterpCollPointSetTreeInfo();

            if ( isPointsSet() )
            { 
                TreeInfo scptscoll = getPointSetFromSurveyCollectionTreeInfo();
                TreeInfo sciptscoll = getPointSetFromSeismicCollectionTreeInfo();
            
                if ( pscoll != null )
                {
                    if ( scptscoll != null ) pscoll.Add( scptscoll );
                    if ( sciptscoll != null ) pscoll.Add( sciptscoll );
                }
                else
                {
                    // With no loose point sets, the seismic-collection node becomes the root when
                    // present, and the survey-collection node is attached under it.
                    if ( sciptscoll != null ) 
                        pscoll = sciptscoll;
                    else 
                        pscoll = scptscoll;
                    if ( pscoll != null && pscoll != scptscoll ) 
                        pscoll.Add( scptscoll );
                }
            }

            if ( pscoll != null )
            {
                if ( seisrootpscoll != null )
                    pscoll.Add( seisrootpscoll );
                if ( intpcolps != null )
                    pscoll.Add( intpcolps ); //that's all the PointSets there is
            }
            else
            {
                // If still no root exists, the seismic-root tree is preferred, with the project
                // tree attached beneath it; otherwise the project tree itself becomes the root.
                if ( seisrootpscoll != null )
                    pscoll = seisrootpscoll;
                else
                    pscoll = intpcolps;
                if ( pscoll != null && pscoll != intpcolps )
                    pscoll.Add( intpcolps );
            }

            // A placeholder node makes sure the list reply always carries a tree, even when
            // nothing was found.
            if ( pscoll == null )
            { 
                if ( isPointsSet() )
                    pscoll = new TreeInfo( "PointSet", "<None found>" );
                else
                    pscoll = new TreeInfo( "PolylineSet", "<None found>" );
            }

            return pscoll;
        }
    }
}
