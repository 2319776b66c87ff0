// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): pipe networks, their parts (pipes and
// structures), parts lists and part families. A part names its network by id; a network finds its parts by that id.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A pipe network: the parts list it draws from and the pipes and structures that belong to it.</summary>
    public partial class Network : Entity
    {
        internal ObjectId partsListId;

        public ObjectId PartsListId
        {
            get => partsListId;
            set { CorridorsSupport.Changing(this); partsListId = value; }
        }

        public ObjectIdCollection GetPipeIds() => PartIds<Pipe>();
        public ObjectIdCollection GetStructureIds() => PartIds<Structure>();

        private ObjectIdCollection PartIds<T>() where T : Part =>
            database == null ? new ObjectIdCollection()
                : new ObjectIdCollection(CivilDocument.GetCivilDocument(database).Live<T>().Where(p => p.networkId == ObjectId).Select(p => p.ObjectId));
    }

    /// <summary>A part of a pipe network; its name is unique within its network.</summary>
    public partial class Part : Entity
    {
        internal ObjectId networkId;

        public ObjectId NetworkId => networkId;
        public DomainType Domain => this is Structure ? DomainType.Structure : DomainType.Pipe;

        protected internal override IEnumerable<Entity> NameScope() => base.NameScope().OfType<Part>().Where(p => p.networkId == networkId);
    }

    public partial class Pipe : Part
    {
        internal Point3d startPoint;
        internal Point3d endPoint;

        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { startPoint, endPoint };
        protected internal override Type StyleType => typeof(PipeStyle);
    }

    public partial class Structure : Part
    {
        internal Point3d location;

        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { location };
        protected internal override Type StyleType => typeof(StructureStyle);
    }

    /// <summary>A parts list: the part families (of pipes and of structures) a network can use.</summary>
    public partial class PartsList : DBObject
    {
        internal string name = "";
        [Ownership] internal List<ObjectId> partFamilyIds = new List<ObjectId>();

        public ObjectIdCollection GetPartFamilyIdsByDomain(DomainType domain) =>
            new ObjectIdCollection(partFamilyIds.Where(id => id.Target is PartFamily f && !f.IsErased && f.domain == domain));
    }

    /// <summary>A family of pipe or structure parts in a parts list.</summary>
    public partial class PartFamily : DBObject
    {
        internal string name = "";
        internal string description = "";
        internal DomainType domain;

        public string Name => name;
        public string Description => description;
    }
}
