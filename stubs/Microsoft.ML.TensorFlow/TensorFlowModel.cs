// Stand-in for the package Microsoft.ML.TensorFlow, which is not served here. It keeps only the
// members the player calls, and runs the model folder's ONNX model (model.onnx) through
// ONNX Runtime, by way of Microsoft.ML.OnnxTransformer.
using Microsoft.ML.Data;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.Onnx;

namespace Microsoft.ML
{
    /// <summary>
    /// Loads a model folder, as the real package's catalog extension does.
    /// </summary>
    public static class TensorflowCatalog
    {
        /// <summary>
        /// Loads the folder's model.onnx.
        /// </summary>
        public static TensorFlowModel LoadTensorFlowModel(this ModelOperationsCatalog catalog, string modelLocation)
        {
            return new TensorFlowModel(Path.Combine(modelLocation, "model.onnx"));
        }
    }
}

namespace Microsoft.ML.Transforms
{
    /// <summary>
    /// A loaded model folder: its ONNX model file.
    /// </summary>
    public sealed class TensorFlowModel
    {
        readonly string modelFile;
        readonly MLContext mlContext = new MLContext();

        internal TensorFlowModel(string modelFile)
        {
            this.modelFile = modelFile;
        }

        /// <summary>
        /// Lists the model's inputs and then its outputs, each a vector with the model's dimensions.
        /// </summary>
        public DataViewSchema GetModelSchema()
        {
            var builder = new DataViewSchema.Builder();
            using (var session = new InferenceSession(modelFile))
            {
                foreach (var pair in session.InputMetadata.Concat(session.OutputMetadata))
                    builder.AddColumn(pair.Key, ToVectorType(pair.Key, pair.Value));
            }
            return builder.ToSchema();
        }

        /// <summary>
        /// Scores the model on the named columns; the model's own shape already holds the batch
        /// dimension, so addBatchDimensionInput changes nothing.
        /// </summary>
        public TensorFlowEstimator ScoreTensorFlowModel(string[] outputColumnNames, string[] inputColumnNames, bool addBatchDimensionInput = false)
        {
            return new TensorFlowEstimator(mlContext.Transforms.ApplyOnnxModel(outputColumnNames, inputColumnNames, modelFile));
        }

        static VectorDataViewType ToVectorType(string name, NodeMetadata metadata)
        {
            if (metadata.ElementType != typeof(float))
                throw new NotSupportedException($"Column {name}: only float tensors are supported, not {metadata.ElementType}");
            // A dimension the model leaves open (-1) is unknown (0) to ML.NET.
            int[] dims = metadata.Dimensions.Select(d => Math.Max(d, 0)).ToArray();
            return new VectorDataViewType(NumberDataViewType.Single, dims);
        }
    }

    /// <summary>
    /// Not yet fitted scoring of the model.
    /// </summary>
    public sealed class TensorFlowEstimator
    {
        readonly OnnxScoringEstimator estimator;

        internal TensorFlowEstimator(OnnxScoringEstimator estimator)
        {
            this.estimator = estimator;
        }

        /// <summary>
        /// Fits to the input's schema.
        /// </summary>
        public TensorFlowTransformer Fit(IDataView input)
        {
            return new TensorFlowTransformer(estimator.Fit(input));
        }
    }

    /// <summary>
    /// Fitted scoring of the model.
    /// </summary>
    public sealed class TensorFlowTransformer
    {
        readonly OnnxTransformer transformer;

        internal TensorFlowTransformer(OnnxTransformer transformer)
        {
            this.transformer = transformer;
        }

        /// <summary>
        /// Adds the model's output columns to the input.
        /// </summary>
        public IDataView Transform(IDataView input)
        {
            return transformer.Transform(input);
        }
    }
}
