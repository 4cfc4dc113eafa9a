// Stand-in for the CAD host's API, written from the add-in's calls (not the real host): the
// connection to the road geometry of a model. A model has a geometric model once an alignment
// was added to it (Host.AddAlignment).
using System;
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.StandIn;

namespace Bentley.CifNET.SDK
{
    public class ConsensusConnection : IDisposable
    {
        private readonly ModelData model;

        public ConsensusConnection(Bentley.DgnPlatformNET.DgnModelRef modelRef)
            : this(modelRef.StandInModel)
        {
        }

        internal ConsensusConnection(ModelData model)
        {
            this.model = model;
        }

        public IEnumerable<GeometricModel> GetAllGeometricModels()
        {
            var models = new List<GeometricModel>();
            var active = GetActiveGeometricModel();
            if (active != null)
            {
                models.Add(active);
            }
            return models;
        }

        /// <summary>Null when the model has no alignment.</summary>
        public GeometricModel GetActiveGeometricModel()
        {
            return model.Alignments.Count > 0 ? new GeometricModel(model) : null;
        }

        public void Dispose()
        {
        }
    }
}

namespace Bentley.CifNET.SDK.Edit
{
    public class ConsensusConnectionEdit : ConsensusConnection
    {
        private ConsensusConnectionEdit(ModelData model)
            : base(model)
        {
        }

        /// <summary>The connection to the active model.</summary>
        public static ConsensusConnectionEdit GetActive()
        {
            return new ConsensusConnectionEdit(Host.ActiveModel);
        }
    }
}
