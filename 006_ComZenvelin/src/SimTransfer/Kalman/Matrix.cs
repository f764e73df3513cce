/*
 * A matrix of doubles whose size is fixed when it is made. Multiply, Add, Subtract and Transpose
 * each build and return a new matrix and leave both operands as they were; Add and Subtract share
 * Combine, differing only in the sign. InvertSsgj instead overwrites items. It moves each pivot
 * into place with SwapRows and SwapCols, records every swap in two arrays, and replays them
 * backwards at the end.
 */
using System;

namespace SimTransfer.Kalman
{
    /// <summary>
    /// A dense matrix of doubles for the Kalman filter: the products, sums and transposes return
    /// new matrices; InvertSsgj inverts in place (Gauss-Jordan with full pivoting).
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// Rows and Cols are read from this array, so every size check in the class follows its
        /// dimensions.
        /// </summary>
        private readonly double[,] items;

        public int Rows { get { return items.GetLength(0); } }

        public int Cols { get { return items.GetLength(1); } }

        /// <summary>
        /// A 1×1 matrix holding 0.
        /// </summary>
        public Matrix()
            : this(1, 1)
        {
        }

        public Matrix(int rows, int cols)
        {
            // A zero or negative size throws before anything is allocated, so every matrix holds
            // at least one element.
            if (rows < 1 || cols < 1)
            {
                throw new ArgumentException("a matrix needs at least one row and one column");
            }
            items = new double[rows, cols];
        }

        public Matrix(Matrix other)
        {
            // Cloning a double array copies the values, so later writes to either matrix do not
            // show in the other.
            items = (double[,])other.items.Clone();
        }

        public double this[int row, int col]
        {
            get { return items[row, col]; }
            set { items[row, col] = value; }
        }

        public void Zero()
        {
            Array.Clear(items, 0, items.Length);
        }

        /// <summary>
        /// Puts value on the diagonal and 0 everywhere else (a non-square matrix gets its leading
        /// diagonal, e.g. 1×2 becomes [value, 0]).
        /// </summary>
        public void SetIdentity(double value)
        {
            Zero();
            // Math.Min keeps the loop inside both dimensions: a 3×2 matrix gets value at [0,0] and
            // [1,1] only.
            for (int i = 0; i < Math.Min(Rows, Cols); i++)
            {
                items[i, i] = value;
            }
        }

        public Matrix Multiply(Matrix other)
        {
            if (Cols != other.Rows)
            {
                throw new ArgumentException("matrix sizes do not match for a product");
            }
            // The result takes this matrix's rows and other's columns. For example, 2×3 times 3×4
            // gives 2×4, and each element is a sum of 3 products.
            Matrix result = new Matrix(Rows, other.Cols);
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < other.Cols; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < Cols; k++)
                    {
                        sum += items[i, k] * other.items[k, j];
                    }
                    result.items[i, j] = sum;
                }
            }
            return result;
        }

        public Matrix Add(Matrix other)
        {
            return Combine(other, 1);
        }

        public Matrix Subtract(Matrix other)
        {
            return Combine(other, -1);
        }

        public Matrix Transpose()
        {
            Matrix result = new Matrix(Cols, Rows);
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    result.items[j, i] = items[i, j];
                }
            }
            return result;
        }

        /// <summary>
        /// Inverts this square matrix in place; a singular matrix throws.
        /// </summary>
        public void InvertSsgj()
        {
            int n = Rows;
            if (n != Cols)
            {
                throw new InvalidOperationException("only a square matrix can be inverted");
            }
            int[] rowSwap = new int[n];
            int[] colSwap = new int[n];
            for (int k = 0; k < n; k++)
            {
                // the largest remaining element becomes the pivot
                double max = 0;
                // The search covers only the block from row k and column k down, so pivots already
                // used stay in place. The strict > keeps the first of equal maxima in row order.
                for (int i = k; i < n; i++)
                {
                    for (int j = k; j < n; j++)
                    {
                        if (Math.Abs(items[i, j]) > max)
                        {
                            max = Math.Abs(items[i, j]);
                            rowSwap[k] = i;
                            colSwap[k] = j;
                        }
                    }
                }
                // Only an exactly zero block throws; a very small pivot is still used.
                if (max == 0)
                {
                    throw new InvalidOperationException("the matrix is singular");
                }
                // After both swaps the chosen pivot sits at [k,k].
                SwapRows(k, rowSwap[k]);
                SwapCols(k, colSwap[k]);

                // The pivot becomes its reciprocal, and row k is then scaled by it. The update
                // loop below relies on that scaled row.
                items[k, k] = 1 / items[k, k];
                for (int j = 0; j < n; j++)
                {
                    if (j != k)
                    {
                        items[k, j] *= items[k, k];
                    }
                }
                for (int i = 0; i < n; i++)
                {
                    if (i != k)
                    {
                        for (int j = 0; j < n; j++)
                        {
                            if (j != k)
                            {
                                // Column k is still unchanged here; negating it first, as the next
                                // loop does, would corrupt this update.
                                items[i, j] -= items[i, k] * items[k, j];
                            }
                        }
                    }
                }
                for (int i = 0; i < n; i++)
                {
                    if (i != k)
                    {
                        items[i, k] = -items[i, k] * items[k, k];
                    }
                }
            }
            // undo the pivot swaps in reverse order, rows and columns exchanged
            for (int k = n - 1; k >= 0; k--)
            {
                // For example, [[2,0],[0,4]] takes its first pivot 4 from [1,1], so rows 0,1 and
                // columns 0,1 are swapped. The elimination gives [[0.25,0],[0,0.5]], and undoing
                // the swaps gives [[0.5,0],[0,0.25]].
                SwapCols(k, rowSwap[k]);
                SwapRows(k, colSwap[k]);
            }
        }

        private Matrix Combine(Matrix other, int sign)
        {
            // Add and Subtract need equal shapes; there is no broadcasting.
            if (Rows != other.Rows || Cols != other.Cols)
            {
                throw new ArgumentException("matrix sizes do not match");
            }
            Matrix result = new Matrix(Rows, Cols);
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    result.items[i, j] = items[i, j] + sign * other.items[i, j];
                }
            }
            return result;
        }

        private void SwapRows(int a, int b)
        {
            // Swapping an index with itself returns at once, which is the case whenever the pivot
            // is already on the diagonal.
            if (a == b)
            {
                return;
            }
            for (int j = 0; j < Cols; j++)
            {
                double t = items[a, j];
                items[a, j] = items[b, j];
                items[b, j] = t;
            }
        }

        private void SwapCols(int a, int b)
        {
            if (a == b)
            {
                return;
            }
            for (int i = 0; i < Rows; i++)
            {
                double t = items[i, a];
                items[i, a] = items[i, b];
                items[i, b] = t;
            }
        }
    }
}
