/*
 * Shared base for point-set commands in the PTS command group. It holds the Petrel objects
 * resolved for one request: seismic root, seismic project, project, collections, and the current
 * point set or polyline set. pointSetInit must succeed before the other helpers run. objtyp_
 * decides whether each helper works on point sets or polyline sets. getBasicInfo and getData both
 * depend on getPointSetInterpretation having resolved the object for droid_.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel;

namespace galvoVan
{
    abstract class PointSetsWorkPackage : DataAccessWorkPackage
    {
        protected SeismicRoot seisroot_;
        protected SeismicProject seisproj_;
        protected Slb.Ocean.Petrel.DomainObject.Project project_;
        protected Slb.Ocean.Petrel.DomainObject.Collection collection_;
        protected InterpretationCollection interpcoll_;
        protected SeismicCollection seiscoll_;
        protected SurveyCollection surveycoll_;
        protected Slb.Ocean.Petrel.DomainObject.Shapes.PointSet pointset_;
        protected Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet polyline_;

        protected Slb.Ocean.Core.Droid droid_;
        protected Utils.ZDomain.Type zdomtype_;
        protected enum PointSetPropertyType : int{ PointSetProperty = 0, DictionaryProperty = 1 };

        /// <summary>
        /// GenericBoundaryPolygon is set only once a resolved polyline set turns out to be of that
        /// type.
        /// </summary>
        protected enum SetType : int { PointSet = 0, PolyLineSet = 1, GenericBoundaryPolygon = 2 };
        protected SetType settype_;

        /// <summary>
        /// Number of items in the resolved object: 1 for a point set, or its polyline count.
        /// </summary>
        protected int totalnr_;

        protected override CommandGroup commandGroup()
        {
            return CommandGroup.PTS;
        }

        protected string pointsetstr_ = "PointSet";

        internal PointSetsWorkPackage( DataAccessContext ct ) : base(ct)
        {
        }

        internal bool isPointsSet()
        {
            return objtyp_ == pointsetstr_;
        }

        internal bool pointSetInit()
        {
            // The seismic root is taken from the primary project, but the seismic project below is
            // taken from the context's project.
            seisroot_ = Slb.Ocean.Petrel.DomainObject.Seismic.SeismicRoot.Get( Slb.Ocean.Petrel.PetrelProject.PrimaryProject );

            if ( seisroot_ == null )
                return workFailure( "No seismic root in this Petrel project" );
            project_ = Slb.Ocean.Petrel.PetrelProject.PrimaryProject;

            if ( project_ == null )
                return workFailure( "No project found" );

            seisproj_ = Slb.Ocean.Petrel.DomainObject.Seismic.SeismicRoot.Get( ctxt_.project_ ).SeismicProject;
            if ( seisproj_ == null )
                return workFailure( "No seismic data in this Petrel project" );

            // Any object type other than the point-set string is treated as a polyline set.
            if ( objtyp_ == pointsetstr_ )
                settype_ = SetType.PointSet;
            else
                settype_ = SetType.PolyLineSet;

            return true;
        }

        protected bool isInterpretationCollExist()
        {
            // A droid whose text is "<Use-Default>" stands for no specific object, so no lookup is
            // attempted.
            if ( droid_.ToString() == "<Use-Default>" )
                return false;
            // The NoError lookup leaves the field null when the droid does not resolve to this
            // type, and the method then returns false.
            interpcoll_ = getObjForDroidNoError<InterpretationCollection>( droid_ );
            return interpcoll_ != null;
        }

        protected bool isSeismicCollExist()
        {
            if ( droid_.ToString() == "<Use-Default>" )
                return false;
            collection_ = getObjForDroidNoError<Slb.Ocean.Petrel.DomainObject.Collection>( droid_ );
            return collection_ != null;
        }

        protected bool isSurveyCollExist()
        {
            if ( droid_.ToString() == "<Use-Default>" )
                return false;
            surveycoll_ = getObjForDroidNoError<SurveyCollection>( droid_ );
            return surveycoll_ != null;
        }

        protected bool isProjectCollExist()
        {
            if ( droid_.ToString() == "<Use-Default>" )
                return false;
            project_ = getObjForDroidNoError<Slb.Ocean.Petrel.DomainObject.Project>( droid_ );
            return project_ != null;
        }

        protected bool getPointSetInterpretation()
        {
            if ( isPointsSet() )
            {
                // Unlike the existence checks above, this lookup uses the non-NoError
                // getObjForDroid variant.
                pointset_ = getObjForDroid<Slb.Ocean.Petrel.DomainObject.Shapes.PointSet>( droid_ );
                if ( pointset_ == null )
                    return false;
            }
            else
            {
                polyline_ = getObjForDroid<Slb.Ocean.Petrel.DomainObject.Shapes.PolylineSet>( droid_ );
                if ( polyline_ == null )
                    return false;
                // A generic boundary polygon overrides the PolyLineSet type chosen in
                // pointSetInit.
                if ( polyline_.Type == Slb.Ocean.Petrel.DomainObject.Shapes.PolylineType.GenericBoundaryPolygon )
                    settype_ = SetType.GenericBoundaryPolygon;
            }

            return true;
        }

        protected bool getBasicInfo()
        {
            if ( !getPointSetInterpretation() )
                return false;
            if ( isPointsSet() && pointset_ != null )
            {
                // droid_ is replaced with the resolved object's own droid.
                droid_ = pointset_.Droid;
                zdomtype_ = Utils.ZDomain.getType( pointset_.Domain );
                totalnr_ = 1;
            }
            else if ( polyline_ != null )
            {
                droid_ = polyline_.Droid;
                zdomtype_ = Utils.ZDomain.getType( polyline_.Domain );
                // For polyline sets, the count is the number of polylines, which the client can
                // use as the range for the read index.
                totalnr_ = polyline_.PolylineCount;
            }

            return true;
        }

        /// <summary>
        /// Returns an enumerator over the resolved object's points. For polyline sets, polyidx
        /// selects a single polyline. Always returns true.
        /// </summary>
        protected bool getData( out IEnumerator<Slb.Ocean.Geometry.Point3> pts, int polyidx )
        {
            if ( isPointsSet() )
            {
                IPoint3Set ptset = pointset_.Points;
                pts = ptset.GetEnumerator();
            }
            else
            {
                Slb.Ocean.Petrel.DomainObject.Shapes.Polyline polyL = polyline_.GetPolyline( polyidx );
                pts = polyL.GetEnumerator();
            }

            return true;
        }

        internal bool getPointSetProperty()
        {
            return true;
        }
    }
}
