/*
 * Receives surfaces sent over the network as a series of packets and writes them into the Petrel
 * project as 3D horizons, horizon properties, regular height field surfaces or fault stick sets.
 * doInit reads the parent droid argument and picks a worker method from the request kind and the
 * surface type. The first call of a worker reads the remaining string arguments and acknowledges
 * them, and each later call consumes one incoming packet. Packet contents build up in the shared
 * list fields across calls. Only the packet marked last starts a transaction that creates the
 * object and returns its droid. Geometry z values are stored negated, and undefined values become
 * NaN.
 */
using System.Collections.Generic;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.Well;
using System;
using System.Globalization;

namespace galvoVan
{
    //Work pacakages for petrel base
    internal class SurfaceWriteWorkPackage : SurfaceWorkPackage
    {
        protected SeismicCollection seiscoll_;
        /// <summary>
        /// is_, js_ and depthvals_ are parallel lists filled across packets: entry k of each list
        /// gives the lattice i, the lattice j and the value of one sample. They are read only when
        /// the last packet is committed.
        /// </summary>
        protected List<int> is_;
        protected List<int> js_;
        /// <summary>
        /// Samples for a regular height field surface, added per packet and assigned as a whole on
        /// commit.
        /// </summary>
        protected List<RegularHeightFieldSample> rhfssamples_;
        protected List<double> depthvals_;

        protected string newname_;
        protected string exptype_;
        /// <summary>
        /// Set during commit and sent back to the requester. They keep their previous value, null
        /// at first, when the commit creates nothing.
        /// </summary>
        protected string newobjdroidstr_;
        protected string newhor3droidstr_;

        /// <summary>
        /// Name of a child interpretation collection to store into. When it is empty, the parent
        /// itself is used, unless exptype_ is FaultSet.
        /// </summary>
        protected string newfoldernm_;

        /// <summary>
        /// Holds one polyline per incoming fault stick packet.
        /// </summary>
        protected List<FaultInterpretationPolyline> faultsspolylines_;

        /// <summary>
        /// Set when the parent droid argument is &lt;Use-Default&gt;. The workers then take
        /// getDefaultParent instead of resolving a droid.
        /// </summary>
        protected bool usedefault_;

        /// <summary>
        /// Lattice read from the first RHFS packet: node counts, three x/y pairs named for the
        /// i0j0, inj0 and i0jn corners, and then inl0_, crl0_, inln_ and crln_. All of these are
        /// passed in this order to the LatticeInfo constructor.
        /// </summary>
        protected int nri_;
        protected int nrj_;
        protected double i0j0x_;
        protected double i0j0y_;
        protected double inj0x_;
        protected double inj0y_;
        protected double i0jnx_;
        protected double i0jny_;
        protected float inl0_;
        protected float crl0_;
        protected float inln_;
        protected float crln_;
        protected override CommandType commandType()
        {
            return CommandType.WRI;
        }

        /// <summary>
        /// Stays true until a worker has consumed its argument call, and tells that call apart from
        /// the later data calls.
        /// </summary>
        protected bool firstpacket_ = true;
        /// <summary>
        /// Default z domain, replaced by the value parsed from the arguments.
        /// </summary>
        protected Domain zdomain_ = Domain.ELEVATION_TIME;

        internal SurfaceWriteWorkPackage(DataAccessContext ct) : base(ct)
        {
            is_ = new List<int>();
            js_ = new List<int>();
            depthvals_ = new List<double>();
            faultsspolylines_ = new List<FaultInterpretationPolyline>();
            rhfssamples_ = new List<RegularHeightFieldSample>();
        }

        /// <summary>
        /// Returns false when the base surface setup fails or the droid cannot be resolved. For a
        /// request and surface type combination that has no writer, it returns notImplWorkFailure's
        /// result instead.
        /// </summary>
        protected override bool doInit()
        {
            if (!surfaceInit())
                return false;


            string droidstr = nextArg();

            // The literal <Use-Default> skips droid lookup, and the workers later fall back to
            // getDefaultParent.
            if(droidstr == "<Use-Default>")
            {
                usedefault_ = true;
            }
            else if(!usedefault_ && !getDroid(droidstr, out droid_))
            {
                return false;
            }



            // Geometry writes are supported for horizons, regular height field surfaces and fault
            // stick sets. Data writes are supported for horizons only, as properties.
            switch (req_)
            {
                case geometry_arg:
                    switch (surfacetype_)
                    {
                        case SurfaceType.HORIZON:
                            worker_ = new WorkPackage.Worker(writeHorizonGeometry);
                            break;
                        case SurfaceType.RHFS:
                            worker_ = new WorkPackage.Worker(writeRHFSGeometry);
                            break;
                        case SurfaceType.FLTSS:
                            worker_ = new WorkPackage.Worker(writeFaultStickSetGeometry);
                            break;
                        default:
                            return notImplWorkFailure(objtyp_);
                    }
                    break;
                case data_arg:
                    if (surfacetype_ == SurfaceType.HORIZON)
                        worker_ = new WorkPackage.Worker(writeHorizonPropertyData);
                    else
                        return notImplWorkFailure(objtyp_);
                    break;
                default:
                    return notImplWorkFailure(objtyp_);
            }

            return true;
        }

        #region horizon geometry

        /// <summary>
        /// Takes the entry that Utils.getFirst picks from the project's seismic collections.
        /// </summary>
        internal SeismicCollection getDefaultSeismicCollection()
        {
            return (SeismicCollection)Utils.getFirst(seisproj_.SeismicCollections);
        }

        /// <summary>
        /// Reads the collection droid only if haveParsLeft(3) holds, and fails only when nothing
        /// was read. An unresolved droid or &lt;Use-Default&gt; falls back to the project default.
        /// A true result can therefore still leave seiscoll_ null, which writeHor3DGeometry checks.
        /// </summary>
        internal bool getSeismicCollectionFromDroid()
        {
            string seiscolldroid = null;

            if (haveParsLeft(3))
                seiscolldroid = nextArg();

            if (seiscolldroid == null)
            {
                workFailure("Cannot read droid argument");
                return false;
            }

            if (seiscolldroid != "<Use-Default>")
            {
                seiscoll_ = getObjForDroid<SeismicCollection>(new Droid(seiscolldroid));
            }

            if (seiscoll_ == null)
                seiscoll_ = getDefaultSeismicCollection();

            return true;
        }

        /// <summary>
        /// Uses the first interpretation collection under seisroot_ when it has any, otherwise the
        /// first one in seisproj_. Returns false when neither yields a collection.
        /// </summary>
        internal bool getDefaultParent()
        {
            bool havecoll = seisroot_.InterpretationCollectionCount > 0;
            interpcoll_ = (InterpretationCollection)Utils.getFirst(havecoll ? seisroot_.InterpretationCollections : seisproj_.InterpretationCollections);
            return interpcoll_ != null;
        }

        /// <summary>
        /// Handles the argument call of a horizon geometry request. It reads name, seismic
        /// collection droid, horizon type, z domain and folder, then replaces worker_ so that the
        /// data packets go to the 3D or 2D writer.
        /// </summary>
        internal void writeHorizonGeometry()
        {
            // Falls back to the default parent both for <Use-Default> and for a droid that does
            // not resolve to an interpretation collection.
            if (usedefault_ || !getInterpretationCollection())
            {
                if (!getDefaultParent())
                {
                    workFailure("No valid parents found");
                    return;
                }
            }

            if (firstpacket_)//band-aid
            {

                // Arguments are read in a fixed order. The name, collection droid and type are
                // each taken only when haveParsLeft reports enough remaining arguments, while the
                // z domain and folder are always read.
                if (haveParsLeft(4))
                    newname_ = nextArg();

                if (!getSeismicCollectionFromDroid())
                {
                    workFailure("Cannot obtain a valid seismic collection");
                    return;
                }

                string hortype = haveParsLeft(2) ? nextArg() : "";
                // Only a type equal to hor3dstr_ selects the 3D writer. Any other type, including
                // a missing one, selects the 2D writer, which reports a failure.
                bool is3d = hortype == hor3dstr_;

                zdomain_ = Utils.ZDomain.getDomain(nextArg());

                newfoldernm_ = nextArg();

                
                if (is3d)
                    worker_ = new WorkPackage.Worker(writeHor3DGeometry);
                else
                    worker_ = new WorkPackage.Worker(writeHor2DGeometry);

                firstpacket_ = false;
                // Acknowledges the argument call; the data arrives in later calls handled by the
                // new worker.
                putAckPkt();
                return;
            }
            

        }

        public bool isFaultSet()
        {
            // True only for the exact string FaultSet; a null or empty export type counts as
            // false.
            if (string.IsNullOrEmpty(exptype_) || exptype_ != "FaultSet")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks where new objects go: interpcoll_ itself when no folder name is given and the
        /// export is not a fault set. Otherwise it uses a direct child of interpcoll_ named
        /// newfoldernm_, and creates that child if it is missing. Example: folder Horizons reuses
        /// an existing child named Horizons, or else creates one. Both callers lock interpcoll_
        /// first, since a child may be added under it.
        /// </summary>
        private InterpretationCollection getInterpCollectionForStorage()
        {
            
            if (string.IsNullOrEmpty(newfoldernm_) && !isFaultSet())
            {
                return interpcoll_;
            }

            foreach (InterpretationCollection collect in interpcoll_.InterpretationCollections)
            {
                if (collect.Name == newfoldernm_)
                {
                    return collect;
                }
            }

            InterpretationCollection newcoll = interpcoll_.CreateInterpretationCollection(newfoldernm_);
            return newcoll;
        }
		
        /// <summary>
        /// Handles one data packet of a 3D horizon: arrays of inlines, crosslines and double
        /// values, mapped to lattice i/j through the seismic collection's original lattice.
        /// </summary>
        internal void writeHor3DGeometry()
        {
            if (seiscoll_ == null)
            {
                workFailure("No SeismicCollection found");
                return;
            }
            if (seiscoll_.SpatialLattice == null)
            {
                workFailure("No Seismic lattice found");
                return;
            }

            LatticeInfo lat0 = seiscoll_.SpatialLattice.OriginalLattice;

            NetworkRequestPacket nrp = getNextIncomingPacket();
            // A null packet ends this call without an acknowledgement.
            if (nrp == null)
                return;

            NetworkRequestPacket.Interpreter interp = new NetworkRequestPacket.Interpreter(nrp);

            int[] inls = interp.getIntArr();
            int[] crls = interp.getIntArr();
            double[] vals = interp.getDoubleArr();

            int[] tis;
            int[] tjs;

            string msg = Utils.Lattice.getIJFromInlCrl( lat0,
                inls, crls,
                out tis, out tjs);
            
            // Any conversion message fails the work. Samples gathered from earlier packets are
            // then never committed, because commits happen only on the last packet.
            if (msg != null)
            {
                workFailure(msg);
                return;
            }

            int len = tis.Length;
            Index2 sz = lat0.Arrays.SizeIJ;

            for (int ipos = 0; ipos < len; ipos++)
            {
                int i = tis[ipos];
                int j = tjs[ipos];
                // Points outside the lattice are dropped without logging, unlike in
                // writeHorizonProperty3D. For example, with SizeIJ 100 by 200, i=100 is skipped.
                if (i >= 0 && i < sz.I && j >= 0 && j < sz.J)
                {
                    is_.Add(i);
                    js_.Add(j);
                    depthvals_.Add(vals[ipos]);
                }
            }

            // Only the last packet commits. Its end packet carries the new horizon interpretation
            // droid, followed by the 3D horizon droid.
            if (nrp.isLast())
            {
                commitHor3DToDataBase();
                NetworkRequestPacket.SimpleFiller fill = new NetworkRequestPacket.SimpleFiller();

                fill.add(newobjdroidstr_, true);
                fill.add(newhor3droidstr_, true);

                NetworkRequestPacket ret = fill.get(reqid_);
                putEndPacket(ret);
            }
            else
            {
                putAckPkt(nrp.isLast());
            }
        }

        private void commitHor3DToDataBase()
        {
            // An empty name is replaced by a fixed default name.
            if (newname_.Length == 0)
                newname_ = "New OpendTect-Horizon";

            using (Slb.Ocean.Core.ITransaction trans = Slb.Ocean.Core.DataManager.NewTransaction())
            {

                // Without a parent collection nothing is created or committed, and both droid
                // strings keep their earlier values.
                if (interpcoll_ != null)
                {
                    trans.Lock(interpcoll_);
                    InterpretationCollection storagecoll = getInterpCollectionForStorage();
                    trans.Lock(storagecoll);

                    // Creates the interpretation in the parsed z domain, then its 3D grid on
                    // seiscoll_. The grid's field is indexed by the same i/j that were gathered
                    // from the packets.
                    HorizonInterpretation hi3d = storagecoll.CreateHorizonInterpretation(newname_, zdomain_);
                    newobjdroidstr_ = hi3d.Droid.ToString();
                    HorizonInterpretation3D hi = hi3d.CreateHorizonInterpretation3D(seiscoll_);
                    newhor3droidstr_ = hi.Droid.ToString();
                    IRegularHeightField field = hi.RegularHeightField;
                    for (int il = is_.Count, idx = 0; idx < il; idx++)
                    {
                        // Each value is narrowed to float before the undefined check. Defined
                        // values are stored negated, so a sent 1500.0 is written as -1500.0, and
                        // undefined values become NaN.
                        float val = (float)depthvals_[idx];
                        field[is_[idx], js_[idx]] = Utils.Num.isUdf(val) ? double.NaN : -val;

                    }
                    trans.Commit();
                }
               
            }
        }

        /// <summary>
        /// Argument call of a horizon property request. It reads the property name and, if an
        /// argument remains, the horizon type, then replaces worker_ with the 3D or 2D property
        /// writer.
        /// </summary>
        internal void writeHorizonPropertyData()
        {
            if (firstpacket_)
            {
                newname_ = nextArg();
                string hortype = haveParsLeft(1) ? nextArg() : "";
                bool is3d = hortype == hor3dstr_;
                if (is3d)
                    worker_ = new WorkPackage.Worker(writeHorizonProperty3D);
                else
                    worker_ = new WorkPackage.Worker(writeHorizonProperty2D);
                firstpacket_ = false;
                putAckPkt();
            }
        }
        


        internal void writeHorizonProperty3D()
        {
            // The target 3D horizon is resolved again on every packet, and a failure ends the
            // work.
            if (!getHorizonInterpretation3D())
            {
                workFailure("Could not obtain 3D Horizon from Droid");
                return;
            }

            LatticeInfo lat0 = horinterp3d_.SpatialLattice.OriginalLattice;


            NetworkRequestPacket nrp = getNextIncomingPacket();
            if (nrp == null)
                return;
            NetworkRequestPacket.Interpreter interp = new NetworkRequestPacket.Interpreter(nrp);

            int[] inls = interp.getIntArr();
            int[] crls = interp.getIntArr();
            float[] vals = interp.getFloatArr();

            int[] tis;
            int[] tjs;

            string msg = Utils.Lattice.getIJFromInlCrl(lat0,
                inls, crls,
                out tis, out tjs);

            if (msg != null)
            {
                workFailure(msg);
                return;
            }

            int len = tis.Length;
            Index2 sz = lat0.Arrays.SizeIJ;

            for (int ipos = 0; ipos < len; ipos++)
            {
                int i = tis[ipos];
                int j = tjs[ipos];

                // Unlike the geometry path, each rejected point is logged with its i/j and the
                // lattice size before being skipped.
                if (i < 0 || i >= sz.I || j < 0 || j >= sz.J)
                {
                    putErrorMessageInLog(String.Format("Index out of bound, i={0}, j={1}, mac value : {2}-{3}",i,j, sz.I, sz.J));
                    continue;
                }
                
                is_.Add(i);
                js_.Add(j);
                depthvals_.Add(vals[ipos]);
            }

            // Both branches acknowledge the packet. The last one also saves the property, but no
            // droid is sent back.
            if (nrp.isLast())
            {
                saveHorizonProperty3D();
                putAckPkt(nrp.isLast());
            }
            else
            {
                putAckPkt(nrp.isLast());
            }
        }

        /// <summary>
        /// Creates one property on horinterp3d_ with the default seismic color template and names
        /// it newname_. Values are written without negation, and undefined ones as NaN.
        /// </summary>
        internal void saveHorizonProperty3D()
        {
            Template templ = Slb.Ocean.Petrel.PetrelProject.WellKnownTemplates.SeismicColorGroup.SeismicDefault;

            using (Slb.Ocean.Core.ITransaction trans = Slb.Ocean.Core.DataManager.NewTransaction())
            {
                trans.Lock(horinterp3d_);
                HorizonProperty3D hprop = horinterp3d_.CreateProperty(templ);

                hprop.Name = newname_;

                for (int il = is_.Count, idx = 0; idx < il; idx++)
                {
                    float val = (float)depthvals_[idx];
                    hprop[is_[idx], js_[idx]] = Utils.Num.isUdf(val) ? double.NaN : val;
                    
                }
                trans.Commit();
            }
        }

        internal void writeHor2DGeometry()
        {
            workFailure("Writing 2D geomtrey Not implemented yet");
        }

        internal void writeHorizonProperty2D()
        {
            workFailure("Writing 2D attributes Not implemented yet");
        }
        #endregion
        #region RHFS

        /// <summary>
        /// Regular height field writer, used for every call of the request. Each call resolves the
        /// parent; the first call reads the lattice arguments, and later calls read sample packets.
        /// </summary>
        internal void writeRHFSGeometry()
        {

            // With <Use-Default> the default parent is used. Otherwise a plain collection is tried
            // first and an interpretation collection second, and failing both ends the work.
            if (usedefault_)
            {
                if (!getDefaultParent())
                {
                    workFailure("No valid parents found");
                    return;
                }
            }
            else if (!getCollection() && !getInterpretationCollection())
            {
                workFailure("No valid collection found");
                return;
            }
            if (firstpacket_)
            {
                newname_ = nextArg();
                zdomain_ = Utils.ZDomain.getDomain(nextArg());

                newfoldernm_ = nextArg();


                nri_ = Convert.ToInt32(nextArg());
                nrj_ = Convert.ToInt32(nextArg());
                // Coordinates are parsed with the invariant culture, so a decimal point is
                // expected whatever the machine locale. Malformed text throws from Convert.
                i0j0x_ = Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                i0j0y_ = Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                inj0x_ = Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                inj0y_ = Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                i0jnx_ = Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                i0jny_ = Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                // These four values are parsed as double and narrowed to float for LatticeInfo.
                inl0_ = (float)Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                crl0_ = (float)Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                inln_ = (float)Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);
                crln_ = (float)Convert.ToDouble(nextArg(), CultureInfo.InvariantCulture);

                firstpacket_ = false;
                putAckPkt();
                return;
            }
            NetworkRequestPacket nrp = getNextIncomingPacket();
            if (nrp == null)
                return;
            NetworkRequestPacket.Interpreter interp = new NetworkRequestPacket.Interpreter(nrp);

            int[] ii = interp.getIntArr();
            int[] ij = interp.getIntArr();
            double[] zz = interp.getDoubleArr();
            int size = ii.Length;
            // The sample count follows the i array. Each z is passed through Utils.Num.getPropVal
            // and then negated unless undefined, so 250.5 becomes -250.5. Every value is logged.
            for (int idx = 0; idx < size; idx++)
            {
                float fv = (float)zz[idx];
                Utils.Num.getPropVal(fv, out fv);
                double v = Utils.Num.isUdf(fv) ? double.NaN : -fv;
                putMessageInLog(string.Format("Depth val : {0}", v));
                rhfssamples_.Add(new RegularHeightFieldSample(ii[idx], ij[idx], v));
            }
            // On the last packet the surface is committed, and its droid is returned in the end
            // packet.
            if (nrp.isLast())
            {
                commitRHFSToDataBase();
                NetworkRequestPacket.SimpleFiller fill = new NetworkRequestPacket.SimpleFiller();

                fill.add(newobjdroidstr_, true);
                NetworkRequestPacket ret = fill.get(reqid_);
                putEndPacket(ret);
            }
            else
            {
                putAckPkt(nrp.isLast());
            }
        }

        /// <summary>
        /// Builds the lattice from the first-call arguments with the primary project's coordinate
        /// reference system. It creates the surface under interpcoll_ if that is set, otherwise
        /// under collection_; with neither, nothing is created.
        /// </summary>
        internal void commitRHFSToDataBase()
        {
            using (Slb.Ocean.Core.ITransaction trans = Slb.Ocean.Core.DataManager.NewTransaction())
            {
                // Write the RHFSinformation  
                LatticeInfo lattice = new LatticeInfo(
                    nri_, nrj_, i0j0x_, i0j0y_, inj0x_, inj0y_, i0jnx_, i0jny_, inl0_, crl0_, inln_, crln_, true);

                if (interpcoll_ != null)
                {
                    trans.Lock(interpcoll_);
                    RegularHeightFieldSurface rhfs = interpcoll_.CreateRegularHeightFieldSurface(newname_, new SpatialLatticeInfo(lattice, Slb.Ocean.Petrel.PetrelProject.PrimaryProject.GetCoordinateReferenceSystem()));
                    newobjdroidstr_ = rhfs.Droid.ToString();
                    rhfs.Samples = rhfssamples_;
                    rhfs.Domain = zdomain_;
                    trans.Commit();

                }
                else if (collection_ != null)
                {
                    trans.Lock(collection_);
                    RegularHeightFieldSurface rhfs = collection_.CreateRegularHeightFieldSurface(newname_, new SpatialLatticeInfo(lattice, Slb.Ocean.Petrel.PetrelProject.PrimaryProject.GetCoordinateReferenceSystem()));
                    newobjdroidstr_ = rhfs.Droid.ToString();
                    rhfs.Samples = rhfssamples_;
                    rhfs.Domain = zdomain_;
                    trans.Commit();
                }

            }
        }
        #endregion
        #region FLTSS

        /// <summary>
        /// Fault stick set writer. After the argument call (name, z domain, export type, folder),
        /// each packet carries one stick as x, y and z arrays, with z negated. The last packet
        /// commits all sticks and returns the new droid in its acknowledgement.
        /// </summary>
        internal void writeFaultStickSetGeometry()
        {
            if (usedefault_ || !getInterpretationCollection())
            {
                if (!getDefaultParent())
                {
                    workFailure("No valid parents found");
                    return;
                }
            }
            if (firstpacket_)
            {
                newname_ = nextArg();
                zdomain_ = Utils.ZDomain.getDomain(nextArg());
                exptype_ = nextArg();
                newfoldernm_ = nextArg();
                firstpacket_ = false;
                putAckPkt();
                return;
            }
            NetworkRequestPacket nrp = getNextIncomingPacket();
            if (nrp == null)
                return;
            NetworkRequestPacket.Interpreter interp = new NetworkRequestPacket.Interpreter(nrp);

            double[] xx = interp.getDoubleArr();
            double[] yy = interp.getDoubleArr();
            double[] zz = interp.getDoubleArr();

            // The point count comes from the x array. For example, a packet with three points
            // becomes one stick polyline with three vertices.
            int ptnum = xx.Length;
            List<Point3> pt3list = new List<Point3>();
            for (int ipt = 0; ipt < ptnum; ipt++)
            {
                pt3list.Add(new Point3(xx[ipt], yy[ipt], -zz[ipt]));
            }

            Polyline3 polyl3 = new Slb.Ocean.Geometry.Polyline3(pt3list);
            faultsspolylines_.Add(new FaultInterpretationPolyline(polyl3));

            if (nrp.isLast())
            {
                commitFaultStickSetToDataBase();
                putAckPkt(true, newobjdroidstr_);
            }
            else
            {
                putAckPkt(nrp.isLast());
            }
        }

        /// <summary>
        /// Locks the storage collection in addition to interpcoll_, and stores every gathered stick
        /// in a single fault interpretation in the parsed z domain.
        /// </summary>
        private void commitFaultStickSetToDataBase()
        {
            using (Slb.Ocean.Core.ITransaction trans = Slb.Ocean.Core.DataManager.NewTransaction())
            {
                trans.Lock(interpcoll_);
                InterpretationCollection storagecoll = getInterpCollectionForStorage();
                trans.Lock(storagecoll);
                FaultInterpretation fi = storagecoll.CreateFaultInterpretation(newname_, zdomain_);
                newobjdroidstr_ = fi.Droid.ToString();
                fi.SetPolylines(faultsspolylines_);
                trans.Commit();
            }
        }
        #endregion
    }
}
