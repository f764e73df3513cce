/*
 * Smooths a fixed number of independent numeric channels, each with its own two-state Kalman
 * filter. The nested filter follows the usual predict-then-correct cycle on its own matrices, and
 * AutoPredict runs one full cycle per sample. The facade seeds each filter's state and noise
 * levels. GetValue then feeds one sample per channel and writes the filtered values back,
 * resetting a channel with extra cycles when its output strays further from the input than that
 * channel's allowed deviation.
 */
using System;
using SimTransfer.Kalman;

namespace SimTransfer
{
    public class KalmanFacade
    {
        class KalmanFilter
        {
            /// <summary>
            /// Sizes: mP measurement values, dP state values and cP control inputs; with cP at 0 no
            /// control matrix is built.
            /// </summary>
            private int mP = 1;
            private int dP = 2;
            private int cP = 0;

            public Matrix StatePre;
            public Matrix StatePost;
            public Matrix TransitionMatrix;
            public Matrix ControlMatrix;
            public Matrix MeasurementMatrix;
            public Matrix ProcessNoiseCov;
            public Matrix MeasurementNoiseCov;
            public Matrix ErrorCovPre;

            /// <summary>
            /// Largest allowed gap between output and input before a reset; -1 turns the check off.
            /// </summary>
            public double DeviationValue = -1;

            private Matrix gain;
            private Matrix errorCovPost;

            //临时矩阵声明
            private Matrix temp1;
            private Matrix temp2;
            private Matrix temp3;
            private Matrix temp4;
            private Matrix temp5;

            public KalmanFilter()
            {
                //先验估计值
                StatePre = new Matrix(dP, 1);
                StatePre.Zero();

                //后验估计值
                StatePost = new Matrix(dP, 1);
                StatePost.Zero();

                //状态转移矩阵
                TransitionMatrix = new Matrix(dP, dP); ;
                TransitionMatrix.SetIdentity(1);
                // With ones on the diagonal plus this entry, each step adds the second state value
                // to the first, so the state is a value and its rate of change.
                TransitionMatrix[0, 1] = 1;

                //系统噪声偏差(协方差)
                ProcessNoiseCov = new Matrix(dP, dP);
                ProcessNoiseCov.SetIdentity(1);

                //测量矩阵
                MeasurementMatrix = new Matrix(mP, dP);
                MeasurementMatrix.SetIdentity(1);

                //测量噪声偏差(协方差)
                MeasurementNoiseCov = new Matrix(mP, mP);
                MeasurementNoiseCov.SetIdentity(1);

                //先验误差协方差
                ErrorCovPre = new Matrix(dP, dP);

                //后验误差协方差
                errorCovPost = new Matrix(dP, dP);
                errorCovPost.SetIdentity(1);

                //增益
                gain = new Matrix(dP, mP);

                //可选控制量估计
                if (cP > 0)
                {
                    ControlMatrix = new Matrix(dP, cP);
                    ControlMatrix.Zero();
                }

                 //临时矩阵初始化，这样保证在循环中计算矩阵时，不再分配矩阵堆内存，主要考虑效率性能
                 temp1 = new Matrix(dP, dP);
                 temp2 = new Matrix(mP, dP);
                 temp3 = new Matrix(mP, mP);
                 temp4 = new Matrix(mP, dP);
                 temp5 = new Matrix(mP, 1);

            }


            /// <summary>
            /// 计算状态量的预测估计值
            /// </summary>
            /// <returns></returns>
            public Matrix Predict() {
                //x'(k)=A*x(k-1)  +  Bu(k)
                StatePre = TransitionMatrix.Multiply(StatePost);

                //最后一次更新的误差协方差
                // p'(k)=A*p(k-1)*At + q
                temp1 = TransitionMatrix.Multiply(errorCovPost);
                var transitionMatrixT = TransitionMatrix.Transpose();
                // Correct reads StatePre and ErrorCovPre, so Predict must run before each Correct.
                ErrorCovPre = (temp1.Multiply(transitionMatrixT)).Add(ProcessNoiseCov);
              
                return new Matrix(StatePre);
            }


            /// <summary>
            /// 根据预测得到的状态量和观测量计算Kalman增益，进而更新状态量及其协方差
            /// </summary>
            /// <param name="measurement"></param>
            /// <returns></returns>
            public Matrix Correct(Matrix measurement) {

                //K(k)=p'(k)*Ht/(H*p'(k)*Ht + r)  --temp3 中间矩阵
                temp2 = MeasurementMatrix.Multiply(ErrorCovPre);
                var measurementMatrixT = MeasurementMatrix.Transpose();
                // With one measurement value, temp3 is 1 by 1: the innovation covariance H*p'*Ht +
                // r.
                temp3 = (temp2.Multiply(measurementMatrixT)).Add(MeasurementNoiseCov);
                temp3.InvertSsgj();
                // Once temp3 is inverted, transposing temp3*H*p' gives p'*Ht*temp3, which matches
                // the gain formula above because both covariances are symmetric.
                temp4 = temp3.Multiply(temp2);  //temp4=MeasurementMatrix.Transpose() * temp3.Invert() * MeasurementMatrix  pk*Htemp3(逆)   gain及temp4 为中间矩阵
                gain = temp4.Transpose(); //找到公式对应位置 Kk

                //x(k)=x'(k)+K(k)*(Zk-H*x'(k))
                temp5 = measurement.Subtract(MeasurementMatrix.Multiply(StatePre));   //temp5 中间矩阵
                // Moves the state toward the measurement by the gain times the residual between
                // the measurement and the predicted measurement.
                StatePost = (gain.Multiply(temp5)).Add(StatePre);

               //p(k) = (I-K(k)*H)*p'(k)
                errorCovPost = ErrorCovPre.Subtract(gain.Multiply(temp2));

                return new Matrix(StatePost );
            }


            /// <summary>
            /// Returns the prediction made before this measurement is applied, so the value
            /// reported for a sample does not include that sample; the correction only affects
            /// later calls.
            /// </summary>
            public Matrix AutoPredict(Matrix measurement)
            {
                var result = Predict();
                Correct(measurement);

                return result;
            }
        }


        private KalmanFilter[] kmfilters;

        /// <summary>
        /// valueItem is the channel count and must be positive. Missing start values come from a
        /// Random seeded with 1001, so they are the same on every run and lie between 0.0 and 0.9
        /// in steps of 0.1. Missing deviations are -1, which turns resets off.
        /// </summary>
        public KalmanFacade(int valueItem, double[] bgnValue = null, double[] deValue = null)
        {
            if (valueItem <= 0)
            {
                throw new Exception("not enough value items!");
            }

            kmfilters = new KalmanFilter[valueItem];

            var rand = new Random(1001);
            if (bgnValue == null)
            {
                bgnValue = new double[valueItem];
                for (int i = 0; i < valueItem; i++)
                {
                    bgnValue[i] = rand.Next(10) / 10.0;
                }
            }
            if (deValue == null)
            {
                deValue = new double[valueItem];
                for (int i = 0; i < valueItem; i++)
                {
                    deValue[i] = -1;
                }
            }

            for (int i = 0; i < valueItem; i++)
            {
                kmfilters[i] = new KalmanFilter();
                // Both state entries start at the same value, so the filter begins with a rate
                // equal to that value rather than zero.
                kmfilters[i].StatePost[0, 0] = bgnValue[i];
                kmfilters[i].StatePost[1, 0] = bgnValue[i];
                // Process noise far below the measurement noise of 0.1 makes the filter lean on
                // its model and follow the input slowly.
                kmfilters[i].ProcessNoiseCov.SetIdentity(0.00001);
                kmfilters[i].MeasurementNoiseCov.SetIdentity(0.1);
                kmfilters[i].DeviationValue = deValue[i];
            }
        }

        /// <summary>
        /// Returns false and changes nothing when either array length differs from the channel
        /// count. Each channel is stepped once to test the deviation, given five more steps on the
        /// input if needed, and then stepped again, so each call advances every filter at least
        /// twice and the written value comes from the last step. Example: with a deviation of 0.5,
        /// an input of 3 and a first output of 1, the gap of 2 triggers a reset.
        /// </summary>
        public bool GetValue(double[] inValue, ref double[] outValue)
        {
            if (inValue.Length != kmfilters.Length || outValue.Length != kmfilters.Length)
            {
                return false;
            }

            for (int i = 0; i < kmfilters.Length; i++)
            {
                outValue[i] = GetValue(kmfilters[i], inValue[i]);

                if (kmfilters[i].DeviationValue > -1 && Math.Abs(outValue[i] - inValue[i]) > kmfilters[i].DeviationValue)
                {
                    ResetKalmanValue(kmfilters[i], inValue[i]); //重置值
                }
                outValue[i] = GetValue(kmfilters[i], inValue[i]);
            }
            return true;
        }


        private double GetValue(KalmanFilter kmfilter, double inValue)
        {
            // Wraps the sample as the measurement matrix that Correct reads.
            Matrix meas_mat = new Matrix();

            meas_mat[0, 0] = inValue;


            var ret = kmfilter.AutoPredict(meas_mat);
            return ret[0, 0];
        }

        /// <summary>
        /// Five extra cycles on the same input pull the filter toward it; their results are
        /// discarded.
        /// </summary>
        private void ResetKalmanValue(KalmanFilter kmfilter, double inValue)
        {
            //计算次数以重置值
            for (int i = 0; i < 5; i++)
            {
                GetValue(kmfilter, inValue);
            }
        }

    }
}
