/*
 * Keeps running statistics over decimal values fed one at a time through Add: total, count,
 * largest, smallest and mean.
 */
namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Averaget={Averaget}, Count={Count}")]
    public class AverageCalculator
    {
        /// <summary>
        /// 获取总量
        /// </summary>
        public decimal ValueSummary { get; set; }

        /// <summary>
        /// 获取最大值
        /// </summary>
        public decimal MaxValue { get; set; }

        /// <summary>
        /// 获取最小值
        /// </summary>
        public decimal MinValue { get; set; }

        /// <summary>
        /// 获取计数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 获取平均值
        /// </summary>
        public decimal Average
        {
            get
            {
                // Avoids dividing by zero; an empty calculator reports an average of 0.
                if (Count == 0)
                    return decimal.Zero;
                return ValueSummary / Count;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AverageCalculator()
        {
            // MaxValue starts at the smallest decimal and MinValue at the largest, so the first
            // Add replaces both; while Count is 0 they keep these sentinel values.
            MaxValue = decimal.MinValue;
            MinValue = decimal.MaxValue;
        }

        #region 增加数据

        /// <summary>
        /// 增加数据
        /// </summary>
        /// <param name="value">数据条目</param>
        public void Add(decimal value)
        {
            //增加总量
            ValueSummary += value;

            // Example: adding 2, 4 and 9 gives ValueSummary 15, Count 3, Average 5, MaxValue 9 and
            // MinValue 2. Decimal addition throws OverflowException if the sum leaves the decimal
            // range.
            Count ++;

            if (MaxValue < value) //小于最大值，则更换为最大值
                MaxValue = value;

            if (MinValue > value) //大于最小值，则更换为最小值
                MinValue = value;
        }
        #endregion
    }
}
