using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Onnx;

namespace AIAudioPlayer.ML
{
    /// <summary>
    /// Runs a fixed ONNX model through ML.NET in this order: Init, then Fit once with a sample,
    /// then Run any number of times.
    /// </summary>
    class CNNOnnxModel
    {
        /// <summary>
        /// load the model from modelPath and initialize the pipeline.
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // These column names must match the graph's node names and the ColumnName attributes
            // on Input and Output.
            pipeline = mlContext.Transforms.ApplyOnnxModel(
                outputColumnNames: outputColumnNames, 
                inputColumnNames: inputColumnNames, 
                modelFile: modelPath);
            return true;
        }
        /// <summary>
        /// Fit the pipeline to a single example.
        /// The estimator, once fited can be used to input flattened h,w,c tensor 
        /// (BHWC input: batch,height,width,channels or [1;1024;192;2]).
        /// mlcontext.Data.LoadFromEnumerable<Input> requires a flatten 1D array.
        /// </summary>
        /// <param name="inputTensor">flattened input tensor [1 1024 192 2]</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool Fit(float[] inputTensor)
        {
            if (pipeline == null)
                throw new Exception("Init not called");
            if (fitCalled)
                throw new Exception("Fit already called");
            // Set before fitting, so after a Fit that throws, later calls still report that Fit
            // was already called.
            fitCalled = true;
            //load data (must define the whole tensor size i.e 1024 * 192 * 2) 
            var modelInput = new Input { Data = inputTensor };
            var imageData = new List<Input> { modelInput };
            var dataView = mlContext.Data.LoadFromEnumerable(imageData);

            //Execute the fit with the sample data (makes the estimator useful for transform calls) .
            model = pipeline.Fit(dataView);
            return true;
        }

        /// <summary>
        /// runs the fitted model on the input to predict the output.
        /// whole tensor expected. 
        /// </summary>
        /// <param name="inputTensor">input tensor has 1024*192*2 length</param>
        /// <param name="outputTensor">output tensor has 1024*192*8 length</param>
        /// <returns></returns>
        public bool Run(float[] inputTensor,/*in*/ref float[] outputTensor /*out*/)
        {
            if (model == null)
            {
                // Run fails until Fit has succeeded.
                return false;
            }

            var modelInput = new Input { Data = inputTensor };
            // Exactly one row goes in, so Single below gets exactly one row out.
            var dataView = mlContext.Data.LoadFromEnumerable(new List<Input> { modelInput });
            var transformedValues = model.Transform(dataView);

            // Retrieve model scores into Prediction class
            var ouputs = mlContext.Data.CreateEnumerable<Output>(transformedValues, reuseRowObject: false).Single();
            // The caller's array is replaced rather than filled, so its prior length does not
            // matter.
            outputTensor = ouputs.Data;
            return true;
        }

        // Model path for the onnx model file
        string modelPath = @"D:\Temp\onnxenv\modelgf.onnx";

        // Define model's schema
        string[] outputColumnNames = new[] { "overlap_combine_layer_10" };
        string[] inputColumnNames = new[] { "input_11" };

        // initialize MLContext
        MLContext mlContext = new MLContext();

        // Transformer chain (schema binding)
        OnnxScoringEstimator pipeline = null;
        // same but fitted Transformer (schema + data binding input/output dims)
        OnnxTransformer model = null;
        // fit of model called
        bool fitCalled = false;

        public class Input
        {
            /// <summary>
            /// 1024 * 192 * 2 = 393216 floats; the array must have exactly this length to match the
            /// vector column.
            /// </summary>
            [ColumnName("input_11"), VectorType(1024 * 192 * 2)]
            public float[] Data { get; set; }
        }

        public class Output
        {
            /// <summary>
            /// 1024 * 192 * 8 = 1572864 floats, which is eight output channels for each height and
            /// width position.
            /// </summary>
            [ColumnName("overlap_combine_layer_10"), VectorType(1024 * 192 * 8)]
            public float[] Data { get; set; }
        }
    }
}
