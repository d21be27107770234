/*
 * Carries one subject's balance row on top of the inherited SubjectBalanceSum members: price and
 * quantity pairs for opening, debit, credit and closing amounts, year totals, the subject's code,
 * id and level, and currency fields, all as public data without logic.
 */
using System;

namespace ExportAccountNuoNuo
{
    class SubjectBalance : SubjectBalanceSum
    {
        public String balanceDer;
        public double balancePrice;
        public double balanceQuantity;
        public double creditPrice;
        public double creditQuantity;
        public double debitPrice;
        public double debitQuantity;
        public String initDer;
        public double initPrice;
        public double initQuantity;
        public bool isLeaf;
        public String subjectCode;
        public String subjectId;
        public int subjectLevel;
        public String unit;
        public double yearCreditPrice;
        public double yearCreditQtyTotal;
        public double yearDebitPrice;
        public double yearDebitQtyTotal;
        public double yearInitAmt;
        public String auxGroupRelation;
        public String currencyId;
        public String initCurrency;
        /// <summary>
        /// Unlike the numeric year totals above, these currency year totals are held as strings.
        /// </summary>
        public String yearDebitCyTotal;
        public String yearCreditCyTotal;
        public String creditCurrency;
        public String debitCurrency;
    }
}
