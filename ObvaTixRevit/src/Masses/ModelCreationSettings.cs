/*
 * Process-wide singleton of ray-trace and phase settings, read by MassesModelBuilder when it
 * configures the shell calculator and the model parameters.
 */
namespace ObvaTix.Revit.Masses {
    internal class ModelCreationSettings {
        private static readonly ModelCreationSettings instance_ = new ModelCreationSettings();

		private double step_ = 0;
		private int rayTracePrecision_ = 0;
		private int creationPhaseId_ = 0;
		private int demolitionPhaseId_ = 0;
		private int viewToUpdateId_ = 0;

		private ModelCreationSettings() {
            // Defaults are a grid step of 1000 and 5 rays. Both phase ids and the view to update
            // start at -1, which matches InvalidElementId's integer value and means none.
            step_ = 1000;
            rayTracePrecision_ = 5;
            creationPhaseId_ = -1;
            demolitionPhaseId_ = -1;
            viewToUpdateId_ = -1;
        }

		public static ModelCreationSettings Instance {
			get => instance_;
		}

        public double Step {
            get { return step_; }
            set { step_ = value; }
        }

        public int Precision {
            get { return rayTracePrecision_; }
            set { rayTracePrecision_ = value; }
        }

        public int CreationPhaseId {
            get { return creationPhaseId_; }
            set { creationPhaseId_ = value; }
        }

        public int DemolitionPhaseId {
            get { return demolitionPhaseId_; }
            set { demolitionPhaseId_ = value; }
        }

        /// <summary>
        /// Set to a view id to make the next Build update that view; Update resets it to -1.
        /// </summary>
        public int ViewToUpdateId {
            get { return viewToUpdateId_; }
            set { viewToUpdateId_ = value; }
        }
	}
}
