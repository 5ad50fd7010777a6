// Loads MLModel1.mlnet from beside the assembly and classifies one spectrum window.
using Microsoft.ML;
using System;
using System.IO;

namespace AIAudioPlayer.ML
{
    /// <summary>
    /// Spectrum window classifier: Col0 is the label, Col1 to Col250 are the features.
    /// </summary>
    public partial class MLModel1
    {
        /// <summary>
        /// One row of model input.
        /// </summary>
        public class ModelInput
        {
            /// <summary>
            /// ML.NET builds the engine's input schema from this class. It takes each public
            /// property as a column named after the property, so every name here, Col0 included,
            /// must stay exactly as the loaded model expects. Col0 is the only text column; every
            /// other column is a single float.
            /// </summary>
            public string Col0 { get; set; }
            /// <summary>
            /// Col1 is the first of 250 feature values. A float property that is never set keeps
            /// the C# default of 0. For example, a caller that fills only Col1 to Col200 sends
            /// zeros for Col201 to Col250 and gets no error.
            /// </summary>
            public float Col1 { get; set; }
            public float Col2 { get; set; }
            public float Col3 { get; set; }
            public float Col4 { get; set; }
            public float Col5 { get; set; }
            public float Col6 { get; set; }
            public float Col7 { get; set; }
            public float Col8 { get; set; }
            public float Col9 { get; set; }
            public float Col10 { get; set; }
            public float Col11 { get; set; }
            public float Col12 { get; set; }
            public float Col13 { get; set; }
            public float Col14 { get; set; }
            public float Col15 { get; set; }
            public float Col16 { get; set; }
            public float Col17 { get; set; }
            public float Col18 { get; set; }
            public float Col19 { get; set; }
            public float Col20 { get; set; }
            public float Col21 { get; set; }
            public float Col22 { get; set; }
            public float Col23 { get; set; }
            public float Col24 { get; set; }
            public float Col25 { get; set; }
            public float Col26 { get; set; }
            public float Col27 { get; set; }
            public float Col28 { get; set; }
            public float Col29 { get; set; }
            public float Col30 { get; set; }
            public float Col31 { get; set; }
            public float Col32 { get; set; }
            public float Col33 { get; set; }
            public float Col34 { get; set; }
            public float Col35 { get; set; }
            public float Col36 { get; set; }
            public float Col37 { get; set; }
            public float Col38 { get; set; }
            public float Col39 { get; set; }
            public float Col40 { get; set; }
            public float Col41 { get; set; }
            public float Col42 { get; set; }
            public float Col43 { get; set; }
            public float Col44 { get; set; }
            public float Col45 { get; set; }
            public float Col46 { get; set; }
            public float Col47 { get; set; }
            public float Col48 { get; set; }
            public float Col49 { get; set; }
            public float Col50 { get; set; }
            public float Col51 { get; set; }
            public float Col52 { get; set; }
            public float Col53 { get; set; }
            public float Col54 { get; set; }
            public float Col55 { get; set; }
            public float Col56 { get; set; }
            public float Col57 { get; set; }
            public float Col58 { get; set; }
            public float Col59 { get; set; }
            public float Col60 { get; set; }
            public float Col61 { get; set; }
            public float Col62 { get; set; }
            public float Col63 { get; set; }
            public float Col64 { get; set; }
            public float Col65 { get; set; }
            public float Col66 { get; set; }
            public float Col67 { get; set; }
            public float Col68 { get; set; }
            public float Col69 { get; set; }
            public float Col70 { get; set; }
            public float Col71 { get; set; }
            public float Col72 { get; set; }
            public float Col73 { get; set; }
            public float Col74 { get; set; }
            /// <summary>
            /// The order of the properties in this class does not decide which feature a value is.
            /// The model looks up each column by name, so the value set on Col150 is always read as
            /// the column called Col150.
            /// </summary>
            public float Col75 { get; set; }
            public float Col76 { get; set; }
            public float Col77 { get; set; }
            public float Col78 { get; set; }
            public float Col79 { get; set; }
            public float Col80 { get; set; }
            public float Col81 { get; set; }
            public float Col82 { get; set; }
            public float Col83 { get; set; }
            public float Col84 { get; set; }
            public float Col85 { get; set; }
            public float Col86 { get; set; }
            public float Col87 { get; set; }
            public float Col88 { get; set; }
            public float Col89 { get; set; }
            public float Col90 { get; set; }
            public float Col91 { get; set; }
            public float Col92 { get; set; }
            public float Col93 { get; set; }
            public float Col94 { get; set; }
            public float Col95 { get; set; }
            public float Col96 { get; set; }
            public float Col97 { get; set; }
            public float Col98 { get; set; }
            public float Col99 { get; set; }
            public float Col100 { get; set; }
            public float Col101 { get; set; }
            public float Col102 { get; set; }
            public float Col103 { get; set; }
            public float Col104 { get; set; }
            public float Col105 { get; set; }
            public float Col106 { get; set; }
            public float Col107 { get; set; }
            public float Col108 { get; set; }
            public float Col109 { get; set; }
            public float Col110 { get; set; }
            public float Col111 { get; set; }
            public float Col112 { get; set; }
            public float Col113 { get; set; }
            public float Col114 { get; set; }
            public float Col115 { get; set; }
            public float Col116 { get; set; }
            public float Col117 { get; set; }
            public float Col118 { get; set; }
            public float Col119 { get; set; }
            public float Col120 { get; set; }
            public float Col121 { get; set; }
            public float Col122 { get; set; }
            public float Col123 { get; set; }
            public float Col124 { get; set; }
            /// <summary>
            /// Each feature is declared float to match a single-precision column. Changing one to
            /// double would make its column type differ from the model's, and creating the engine
            /// would then fail.
            /// </summary>
            public float Col125 { get; set; }
            public float Col126 { get; set; }
            public float Col127 { get; set; }
            public float Col128 { get; set; }
            public float Col129 { get; set; }
            public float Col130 { get; set; }
            public float Col131 { get; set; }
            public float Col132 { get; set; }
            public float Col133 { get; set; }
            public float Col134 { get; set; }
            public float Col135 { get; set; }
            public float Col136 { get; set; }
            public float Col137 { get; set; }
            public float Col138 { get; set; }
            public float Col139 { get; set; }
            public float Col140 { get; set; }
            public float Col141 { get; set; }
            public float Col142 { get; set; }
            public float Col143 { get; set; }
            public float Col144 { get; set; }
            public float Col145 { get; set; }
            public float Col146 { get; set; }
            public float Col147 { get; set; }
            public float Col148 { get; set; }
            public float Col149 { get; set; }
            public float Col150 { get; set; }
            public float Col151 { get; set; }
            public float Col152 { get; set; }
            public float Col153 { get; set; }
            public float Col154 { get; set; }
            public float Col155 { get; set; }
            public float Col156 { get; set; }
            public float Col157 { get; set; }
            public float Col158 { get; set; }
            public float Col159 { get; set; }
            public float Col160 { get; set; }
            public float Col161 { get; set; }
            public float Col162 { get; set; }
            public float Col163 { get; set; }
            public float Col164 { get; set; }
            public float Col165 { get; set; }
            public float Col166 { get; set; }
            public float Col167 { get; set; }
            public float Col168 { get; set; }
            public float Col169 { get; set; }
            public float Col170 { get; set; }
            public float Col171 { get; set; }
            public float Col172 { get; set; }
            public float Col173 { get; set; }
            public float Col174 { get; set; }
            public float Col175 { get; set; }
            public float Col176 { get; set; }
            public float Col177 { get; set; }
            public float Col178 { get; set; }
            public float Col179 { get; set; }
            public float Col180 { get; set; }
            public float Col181 { get; set; }
            public float Col182 { get; set; }
            public float Col183 { get; set; }
            public float Col184 { get; set; }
            public float Col185 { get; set; }
            public float Col186 { get; set; }
            public float Col187 { get; set; }
            public float Col188 { get; set; }
            public float Col189 { get; set; }
            public float Col190 { get; set; }
            public float Col191 { get; set; }
            public float Col192 { get; set; }
            public float Col193 { get; set; }
            public float Col194 { get; set; }
            public float Col195 { get; set; }
            public float Col196 { get; set; }
            public float Col197 { get; set; }
            public float Col198 { get; set; }
            public float Col199 { get; set; }
            public float Col200 { get; set; }
            public float Col201 { get; set; }
            public float Col202 { get; set; }
            public float Col203 { get; set; }
            public float Col204 { get; set; }
            public float Col205 { get; set; }
            public float Col206 { get; set; }
            public float Col207 { get; set; }
            public float Col208 { get; set; }
            public float Col209 { get; set; }
            public float Col210 { get; set; }
            public float Col211 { get; set; }
            public float Col212 { get; set; }
            public float Col213 { get; set; }
            public float Col214 { get; set; }
            public float Col215 { get; set; }
            public float Col216 { get; set; }
            public float Col217 { get; set; }
            public float Col218 { get; set; }
            public float Col219 { get; set; }
            public float Col220 { get; set; }
            public float Col221 { get; set; }
            public float Col222 { get; set; }
            public float Col223 { get; set; }
            public float Col224 { get; set; }
            public float Col225 { get; set; }
            public float Col226 { get; set; }
            public float Col227 { get; set; }
            public float Col228 { get; set; }
            public float Col229 { get; set; }
            public float Col230 { get; set; }
            public float Col231 { get; set; }
            public float Col232 { get; set; }
            public float Col233 { get; set; }
            public float Col234 { get; set; }
            public float Col235 { get; set; }
            public float Col236 { get; set; }
            public float Col237 { get; set; }
            public float Col238 { get; set; }
            public float Col239 { get; set; }
            public float Col240 { get; set; }
            public float Col241 { get; set; }
            public float Col242 { get; set; }
            public float Col243 { get; set; }
            public float Col244 { get; set; }
            public float Col245 { get; set; }
            public float Col246 { get; set; }
            public float Col247 { get; set; }
            public float Col248 { get; set; }
            public float Col249 { get; set; }
            /// <summary>
            /// Col250 is the last feature: 250 floats from Col1 to Col250 with no gaps. Feature
            /// number n, counting from 1, goes into Coln. A value past the 250th has no property to
            /// go into.
            /// </summary>
            public float Col250 { get; set; }
        }

        /// <summary>
        /// The model's answer: "guitar", "vocals" or "sum".
        /// </summary>
        public class ModelOutput
        {
            /// <summary>
            /// The engine fills this from the model's output column of the same name. The property
            /// must keep this exact name for the predicted class to be copied into it.
            /// </summary>
            public string PredictedLabel { get; set; }
        }

        /// <summary>
        /// The model file, beside the assembly that holds this class.
        /// </summary>
        static readonly string MLNetModelPath = Path.Combine(
            Path.GetDirectoryName(typeof(MLModel1).Assembly.Location), "MLModel1.mlnet");

        /// <summary>
        /// One engine serves the whole process and is created on first use. The true argument asks
        /// Lazy for thread-safe creation: if several threads reach Predict before the engine
        /// exists, CreateEngine still runs once and all of them share its result. If CreateEngine
        /// throws, Lazy keeps that exception and rethrows it on every later access. A model file
        /// that is missing at the first call therefore makes every later Predict fail for the rest
        /// of the process, even if the file appears later.
        /// </summary>
        static readonly Lazy<PredictionEngine<ModelInput, ModelOutput>> _engine =
            new Lazy<PredictionEngine<ModelInput, ModelOutput>>(CreateEngine, true);

        /// <summary>
        /// Reads the model file from disk and wraps it in a prediction engine typed to ModelInput
        /// and ModelOutput. It is called only through _engine, so the file is read at most once per
        /// process.
        /// </summary>
        static PredictionEngine<ModelInput, ModelOutput> CreateEngine()
        {
            // The context is used only to load the model and build the engine here; no field of
            // this class keeps it.
            var mlContext = new MLContext();
            // Load also returns the schema of the data the model was trained on. That schema is
            // discarded because the engine takes its input schema from ModelInput.
            ITransformer model = mlContext.Model.Load(MLNetModelPath, out _);
            // Creating the engine checks ModelInput and ModelOutput against the loaded model's
            // columns. A renamed or retyped property therefore fails here, on the first Predict,
            // not when the program starts.
            return mlContext.Model.CreatePredictionEngine<ModelInput, ModelOutput>(model);
        }

        /// <summary>
        /// Predicts the label of one input row.
        /// </summary>
        public static ModelOutput Predict(ModelInput input)
        {
            // The first call pays for reading the model file; later calls reuse the same engine.
            // Each call scores one row and returns a new ModelOutput whose PredictedLabel holds
            // the class the model chose for the 250 features in input.
            return _engine.Value.Predict(input);
        }
    }
}
