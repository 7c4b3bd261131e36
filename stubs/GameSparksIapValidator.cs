// Stand-in for the store's purchase validation, which the game server asks for through its GameSparks
// backend. It answers every receipt as not paid, except one that a test's own call marked as paid.
using System.Collections.Generic;
using DraviBex.ServerShared;

namespace DesertWars.GameSparksIntergration
{
    public class GameSparksIapValidator : IIapValidator
    {
        private readonly HashSet<string> _paidReceipts = new HashSet<string>();

        public void MarkPaid(string receipt)
        {
            _paidReceipts.Add(receipt);
        }

        public IapValidateResult Validate(string skuId, string receipt)
        {
            return new IapValidateResult { IsValid = _paidReceipts.Contains(receipt) };
        }
    }
}
