// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): alignments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Civil.DatabaseServices
{
    public partial class Alignment : Feature
    {
        internal ObjectId siteId;
        public ObjectId SiteId => siteId;
    }

    public partial class AlignmentEntity
    {
    }

    public partial class AlignmentEntityCollection
    {
    }

    public partial class AlignmentLine : AlignmentEntity
    {
    }

    public partial class AlignmentArc : AlignmentEntity
    {
    }

    public partial class DesignSpeed
    {
    }

    public partial class DesignSpeedCollection
    {
    }

    public partial class PolylineOptions
    {
    }

    public partial class Profile : Feature
    {
    }

    public partial class ProfileEntity
    {
    }

    public partial class ProfileTangent : ProfileEntity
    {
    }

    public partial class ProfileCircular : ProfileEntity
    {
    }

    public partial class ProfileParabolaSymmetric : ProfileEntity
    {
    }

    public partial class ProfileParabolaAsymmetric : ProfileEntity
    {
    }

    public partial class ProfileEntityCollection
    {
    }

    public partial class ProfilePVI
    {
    }

    public partial class ProfilePVICollection
    {
    }

    public partial class ProfileView : Entity
    {
    }

    public partial class ProfileOverride
    {
    }

    public partial class ProfileOverrideCollection
    {
    }

    public partial class Site : Entity
    {
    }

    public partial class SampleLine : Entity
    {
    }

    public partial class SampleLineGroup : Entity
    {
    }

    public partial class Section : Entity
    {
    }

    public partial class SectionView : Entity
    {
    }

    public partial class SectionViewGroup
    {
    }

    public partial class SectionViewGroupCollection
    {
    }

    public partial class FeatureLine : Feature
    {
        internal ObjectId siteId;
        public ObjectId SiteId => siteId;
    }

    public partial class Parcel : Entity
    {
    }

    public partial class Intersection : Entity
    {
    }

}
