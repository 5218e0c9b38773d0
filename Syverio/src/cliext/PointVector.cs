using System.Reflection;

namespace cliext
{	// ref class wrapper for STL/CLR vector of point pairs
	[DefaultMember("Item")]
	internal class PointVector : impl.PointVectorImpl
	{	// template container wrapper
		public PointVector(PointVector _Right) : base(_Right)
			{	// construct by copying
			}

		public PointVector()
			{	// construct with no elements
			}

		// produce clone of container
		public override object Clone()
			{	// clone container
			// Cloning builds a new PointVector through the copying constructor, so the clone keeps
			// the concrete type.
			return (new PointVector(this)); }
	}
}
