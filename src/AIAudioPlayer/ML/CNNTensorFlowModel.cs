using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.Onnx;
using System.Windows.Forms;
using static Microsoft.ML.DataOperationsCatalog;
using static Microsoft.ML.Transforms.NormalizingEstimator;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace AIAudioPlayer.ML
{
    /// <summary>
    /// Follows the same Init, Fit once, Run sequence as the ONNX model, but loads a TensorFlow
    /// model folder found next to the executable.
    /// </summary>
    class CNNTensorFlowModel
    {
        /// <summary>
        /// These names must equal the ColumnName attributes on Input and Output and the tensor
        /// names inside the loaded model.
        /// </summary>
        public const string modelOutputName = "StatefulPartitionedCall";
        public const string modelInputName = "serving_default_input_9";
        /// <summary>
        /// true once the estimator has been created by Init.
        /// </summary>
        public bool Initialized { get => pipeline != null; }
        public bool FitCalled { get => _fitCalled; }
        /// <summary>
        /// Init replaces {AppExe} with the folder of the running executable.
        /// </summary>
        protected string modelPath = "{AppExe}/modelA";
        protected MLContext mlContext = new MLContext();
        protected Microsoft.ML.Transforms.TensorFlowModel model = null;
        protected Microsoft.ML.Transforms.TensorFlowTransformer transformer = null;
        protected Microsoft.ML.Transforms.TensorFlowEstimator pipeline = null;

        bool _fitCalled = false;

        /// <summary>
        /// These must agree with the VectorType sizes below: 1024 * 192 * 2 = 393216 input floats
        /// and 1024 * 192 * 8 = 1572864 output floats.
        /// </summary>
        public readonly int tensor_InputChannels = 2;
        public readonly int tensor_OutputChannels = 8;
        public readonly int tensorBHWC_height = 1024;
        public readonly int tensorBHWC_width = 192;           //time window
        public readonly int tensorBHWC_channelsInput = 2;
        string _toNativeSeparators(string path)
        {
            // GetFullPath turns the mixed / and \ into a rooted path with native separators.
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// load the model from modelPath and initialize the pipeline.
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Path of exe
            string exeLocation = AppDomain.CurrentDomain.BaseDirectory;
            string workingFolder = _toNativeSeparators(modelPath.Replace("{AppExe}", exeLocation));

            model = mlContext.Model.LoadTensorFlowModel(workingFolder);

            DataViewSchema schema = model.GetModelSchema();
            // Output the names and types of the model's columns
            foreach (DataViewSchema.Column column in schema)
            {
                // Prints the model's columns so the input and output names above can be checked
                // against the loaded model.
                Console.WriteLine($"{column.Name}: {column.Type}");
            }

            // addBatchDimensionInput is false, so no extra batch dimension is put in front of the
            // input.
            pipeline = model.ScoreTensorFlowModel(outputColumnNames: new[] { modelOutputName }, inputColumnNames: new[] { modelInputName }, addBatchDimensionInput: false);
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
            // Init sets model and pipeline together, so either one shows whether Init ran.
            if (model == null)
                throw new Exception("Init not called");
            if (_fitCalled)
                throw new Exception("Fit already called");
            // Set before fitting, so after a Fit that throws, later calls still report that Fit
            // was already called.
            _fitCalled = true;
            //load data (must define the whole tensor size i.e 1024 * 192 * 2)
            var modelInput = new Input { Data = inputTensor };
            var dataset = new List<Input> { modelInput };
            var idv = mlContext.Data.LoadFromEnumerable(dataset);

            //Execute the fit with the sample data (makes the estimator useful for transform calls) .
            transformer = pipeline.Fit(idv);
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
            // Run returns false until Fit has succeeded.
            if (transformer == null)
            {
                return false;
            }

            //executes the call with both input / output data
            var modelInput = new Input { Data = inputTensor };
            var idv = mlContext.Data.LoadFromEnumerable(new List<Input> { modelInput });
            var transformedValues = transformer.Transform(idv);

            // Retrieve model scores into Prediction class
            var ouputs = mlContext.Data.CreateEnumerable<Output>(transformedValues, reuseRowObject: false).Single();
            // The caller's array is replaced rather than filled.
            outputTensor = ouputs.Data;
            return true;
        }

        public class Input
        {
            [ColumnName("serving_default_input_9"), VectorType(1024 * 192 * 2)]
            public float[] Data { get; set; }
        }

        public class Output
        {
            [ColumnName("StatefulPartitionedCall"), VectorType(1024 * 192 * 8)]
            public float[] Data { get; set; }
        }
    }
}
