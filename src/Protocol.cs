/*
 * Defines ranges that read themselves from split text or from network packets and write themselves
 * back, plus a three-axis sampling box built from three ranges. The integer and float step ranges
 * use ensureIntegrity to make the step sign match the direction. Both count samples with size(),
 * give the value at an index, and clip themselves to an available range with limitAvailable.
 * CubeSampling handles its inline, crossline and z ranges in that fixed order for text parsing,
 * packet reading and writing, and clipping.
 */
using System;
using System.Globalization;
using Slb.Ocean.Petrel;
using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace galvoVan
{
abstract class Interval<T>
{
    internal T		start_, stop_;

    abstract internal int	size();
    /// <summary>
    /// nrArgs is static, so the type named in the call decides which value is used, not the
    /// instance; StepInterval hides it with new.
    /// </summary>
    static internal int		nrArgs()	{ return 2; }

    /// <summary>
    /// 8 matches two 4-byte values of int or float; the step variant returns 12 for three.
    /// </summary>
    virtual internal int	sizeInPacket()	{ return 8; }
    virtual internal void	putTo( NetworkRequestPacket.SimpleFiller filler )
				{ }
    virtual internal void	getFrom( NetworkRequestPacket.Interpreter interp )
				{ }
}


abstract class StepInterval<T> : Interval<T>
{
    internal T		step_;

    static new internal int	nrArgs()	{ return 3; }
    override internal int	sizeInPacket()	{ return 12; }
}


class FloatInterval : Interval<float>
{
    internal		FloatInterval( float start = 0, float stop = 0 )
			{ start_ = start; stop_ = stop; }
    internal		FloatInterval( FloatInterval oth )
			{ start_ = oth.start_; stop_ = oth.stop_; }

    override internal int size()
			{
			    // Adding 1e-6 stops a difference such as 2.9999999 from truncating to 2; start 1,
			    // stop 4 gives 1 + 3 = 4.
			    double diff = (stop_ - start_)+ 1e-6;
			    return 1 + (int)diff;
			}
			// floor() is same as int cast in interval

    override internal void putTo( NetworkRequestPacket.SimpleFiller filler )
			{ filler.add(start_).add(stop_); }
    override internal void getFrom( NetworkRequestPacket.Interpreter interp )
			{
			    start_ = interp.getFloat();
			    stop_ = interp.getFloat();
			}
}


class IntStepInterval : StepInterval<int>
{
    internal		IntStepInterval( int start = 0, int stop = 0, int step = 1 )
			    { start_ = start; stop_ = stop; step_ = step;
			      ensureIntegrity(); }
    internal		IntStepInterval( IntStepInterval oth )
			    { start_ = oth.start_; stop_ = oth.stop_;
			      step_ = oth.step_; }
    /// <summary>
    /// Reads up to three words from idx and moves idx past each word it reads, so calls can be
    /// chained over one word array. Missing words keep start 0, stop 0 and step 1; a word that is
    /// not an integer makes Convert.ToInt32 throw.
    /// </summary>
    internal static IntStepInterval create( string[] words, ref int idx )
			    {
				var ret = new IntStepInterval( 0, 0, 1 );
				if ( words == null ) return ret;
				if ( words.Length > idx )
				{
				    ret.start_ = Convert.ToInt32( words[idx] );
				    idx++;
				}
				if ( words.Length > idx )
				{
				    ret.stop_ = Convert.ToInt32( words[idx] );
				    idx++;
				}
				if ( words.Length > idx )
				{
				    ret.step_ = Convert.ToInt32( words[idx] );
				    idx++;
				}
				else
				    ret.step_ = 1;

				ret.ensureIntegrity();
				return ret;
			    }

    internal bool	isRev()
			    { return start_ > stop_; }
    /// <summary>
    /// Makes direction and step sign agree. A zero step becomes 1, a negative step puts the larger
    /// bound first and a positive step puts the smaller bound first: (10, 2, 4) becomes (2, 10, 4),
    /// and (2, 10, -4) becomes (10, 2, -4).
    /// </summary>
    internal void	ensureIntegrity()
			{
			    if ( step_ == 0 ) step_ = 1;

			    if ( step_ < 0 )
			    { if ( start_ < stop_ ) Utils.Swap( ref start_, ref stop_ ); } 
			    else if ( start_ > stop_ ) Utils.Swap( ref start_, ref stop_ );
			}
    /// <summary>
    /// Integer division drops a partial last step: (2, 10, 4) gives 1 + 8/4 = 3 samples at 2, 6 and
    /// 10, and (2, 11, 4) also gives 3.
    /// </summary>
    override internal int size()
			{ return 1 + (stop_ - start_) / step_; }
    public int this[int idx]	{ get { return start_ + idx*step_; } }

    internal int atIndex(int idx)
			    {
				return start_ + idx * step_;
			    }
    internal bool	contains( int nr )
			    {
				// The bounds test is reversed for a descending range. After that, nr must lie on
				// the step grid from start_, so (2, 10, 4) contains 6 but not 5.
				if ( isRev() ? nr > start_ || nr < stop_ : nr < start_ || nr > stop_ )
				    return false;

				return ( nr - start_ ) % step_ == 0;
			    }
    /// <summary>
    /// Clips this range to avail. If avail runs the other way, a flipped copy is used and the
    /// caller's object is not changed. Start and stop are pulled inside avail's bounds, and the
    /// step is raised to at least avail's step in size: (0, 100, 1) against (10, 50, 2) becomes
    /// (10, 50, 2).
    /// </summary>
    internal void	limitAvailable( IntStepInterval avail )
			    {
				bool revd = isRev();
				if ( avail.isRev() != revd )
				{
				    avail = new IntStepInterval(avail);
				    Utils.Swap( ref avail.start_, ref avail.stop_ );
				    avail.step_ = -avail.step_;
				}

				if ( (!revd && start_ < avail.start_)
				  || ( revd && start_ > avail.start_) )
				    start_ = avail.start_;
				if ( (!revd && stop_ > avail.stop_)
				  || ( revd && stop_ < avail.stop_) )
				    stop_ = avail.stop_;
				if ( (!revd && step_ < avail.step_)
				  || ( revd && step_ > avail.step_) )
				    step_ = avail.step_;
			    }
    /// <summary>
    /// Values are taken as received; ensureIntegrity is not applied here.
    /// </summary>
    override internal void getFrom( NetworkRequestPacket.Interpreter interp )
			    {
				start_ = interp.getInt();
				stop_ = interp.getInt();
				step_ = interp.getInt();
			    }
    override internal void putTo( NetworkRequestPacket.SimpleFiller filler )
			    {
				filler.add(start_).add(stop_).add(step_);
			    }
}


class FloatStepInterval : StepInterval<float>
{
    internal		FloatStepInterval( float start = 0, float stop = 0, float step = 1 )
			    { start_ = start; stop_ = stop; step_ = step;
			      ensureIntegrity(); }
    internal		FloatStepInterval( FloatStepInterval oth )
			    { start_ = oth.start_; stop_ = oth.stop_;
			      step_ = oth.step_; }
    internal static FloatStepInterval create( string[] words, ref int idx )
			    {
				var ret = new FloatStepInterval( 0, 0,1 );
				if ( words == null ) return ret;
				if ( words.Length > idx )
				{
				    // The invariant culture makes a dot the decimal separator whatever the
				    // machine's locale.
				    ret.start_ = Convert.ToSingle( words[idx], CultureInfo.InvariantCulture );
				    idx++;
				}
				if ( words.Length > idx )
				{
				    ret.stop_ = Convert.ToSingle( words[idx], CultureInfo.InvariantCulture );
				    idx++;
				}
				if ( words.Length > idx )
				{
				    ret.step_ = Convert.ToSingle( words[idx], CultureInfo.InvariantCulture );
				    idx++;
				}
				ret.ensureIntegrity();
				return ret;
			    }

    internal bool	isRev()
			    { return start_ > stop_; }
    internal void	ensureIntegrity()
			{
			    if ( step_ == 0 ) step_ = 1;

			    if ( step_ < 0 )
			    { if ( start_ < stop_ ) Utils.Swap( ref start_, ref stop_ ); } 
			    else if ( start_ > stop_ ) Utils.Swap( ref start_, ref stop_ );
			}
    override internal int size()
			    {
				// The 1e-6 keeps (0, 1, 0.1) at 11 samples even when the quotient comes out just
				// under 10.
				double diff = (stop_-start_)/step_ + 1e-6;
				return 1 + (int)diff;
			    }
			// floor() is same as int cast in interval
    public float this[int idx]	{ get { return start_ + idx*step_; } }
    internal int	nearestIndex( float x )
			    { return Utils.Num.NINT((x-start_)/step_); }
    internal float	atIndex( int idx )
			    {
				return start_ + idx * step_;
			    }
    internal void	limitAvailable( FloatStepInterval avail )
			    {
				bool revd = isRev();
				if ( avail.isRev() != revd )
				{
				    avail = new FloatStepInterval(avail);
				    Utils.Swap( ref avail.start_, ref avail.stop_ );
				    avail.step_ = -avail.step_;
				}

				if ( (!revd && start_ < avail.start_)
				  || ( revd && start_ > avail.start_) )
				    start_ = avail.start_;
				if ( (!revd && stop_ > avail.stop_)
				  || ( revd && stop_ < avail.stop_) )
				    stop_ = avail.stop_;

				// The step becomes a whole multiple of avail's step: a step of 8 against 4 stays
				// 8. A step of 1 against 4 gives a ratio of 0.25, and a zero ratio is raised to 1,
				// so the step becomes 4.
				int sz = Utils.Num.NINT( step_ / avail.step_ );
				if ( sz == 0 ) sz = 1;
				step_ = avail.step_ * sz;
			    }
    override internal void getFrom( NetworkRequestPacket.Interpreter interp )
			    {
				start_ = interp.getFloat();
				stop_ = interp.getFloat();
				step_ = interp.getFloat();
			    }
    override internal void putTo( NetworkRequestPacket.SimpleFiller filler )
			    {
				filler.add(start_).add(stop_).add(step_);
			    }
}


class CubeSampling
{
    internal IntStepInterval	inlrg_, crlrg_;
    internal FloatStepInterval	zrg_;


    internal			CubeSampling()
				{
				    inlrg_ = new IntStepInterval( 0, 0, 1 );
				    crlrg_ = new IntStepInterval( 0, 0, 1 );
				    zrg_ = new FloatStepInterval( 0, 0, 1 );
				}

    /// <summary>
    /// Leaves all three ranges null; create fills them straight away.
    /// </summary>
    private			CubeSampling( bool dum ) {}

    /// <summary>
    /// Reads up to nine words from idx as start, stop and step for inline, then crossline, then z;
    /// if words run out, the later ranges keep their defaults.
    /// </summary>
    internal static CubeSampling create( string[] words, ref int idx )
				{
				    var ret = new CubeSampling( true );
				    ret.inlrg_ = IntStepInterval.create( words, ref idx );
				    ret.crlrg_ = IntStepInterval.create( words, ref idx );
				    ret.zrg_ = FloatStepInterval.create( words, ref idx );
				    return ret;
				}
    /// <summary>
    /// Reads into the existing ranges in the same inline, crossline, z order that putTo writes.
    /// </summary>
    internal void		getFrom( NetworkRequestPacket.Interpreter interp )
				{
				    inlrg_.getFrom( interp );
				    crlrg_.getFrom( interp );
				    zrg_.getFrom( interp );
				}
    internal void		putTo( NetworkRequestPacket.SimpleFiller filler )
				{
				    inlrg_.putTo( filler );
				    crlrg_.putTo( filler );
				    zrg_.putTo( filler );
				}
    internal void		limitAvailable( CubeSampling avail )
				{
				    inlrg_.limitAvailable( avail.inlrg_ );
				    crlrg_.limitAvailable( avail.crlrg_ );
				    zrg_.limitAvailable( avail.zrg_ );
				}
}

} // namespace galvoVan
