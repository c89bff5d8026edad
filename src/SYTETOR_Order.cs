/*
 * Holds one parsed order as public fields that the manager's loader fills one by one.
 */
using System;
namespace BraraDor
{
    class SYTETOR_Order
    {
        /// <summary>
        /// Defaults are -1 for ids, the current time for the date, an empty symbol and zero
        /// elsewhere. m_load overwrites every field, so these values show only for orders built
        /// elsewhere.
        /// </summary>
        public SYTETOR_Order()
        {
            account_id = -1;
            user_id = -1;
            fecha = DateTime.Now;
            order_id = -1;
            symbol = "";
            lotsize = 0.0;
            bid = 0.0;
            ask = 0.0;
            openprice = 0.0;
            spread = 0.0;
            slippage = 0.0;
            order_type = 0;
            magicnumber = 0;
            is_market_order = 0;
        }
        public int account_id;
        public int user_id;  
        public DateTime fecha;
        public int order_id;
        public string symbol;
        public double lotsize;
        public double bid;
        public double ask;
        public double openprice;
        public double spread;
        public double slippage;
        public int order_type;
        public int magicnumber;
        public int is_market_order;
    }
}
