/*
 * Tracks candle orders through a chain of statuses. Issue creates an Issued order, Read opens it
 * if there is room, TryFulfill matches an opened order by type, and TryStamp, TryBeginDispatch and
 * TryFinishDispatch take it on to Sent. CancelDispatch steps back from Dispatching to Stamped, and
 * CancelIssued deletes an unread order. Each transition checks the order's current status and
 * returns false on a mismatch or an unknown id; only Issue throws.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public sealed class CandleOrderBook
    {
        private sealed class Order
        {
            public int Id;
            public string Type;
            public int Reward;
            public CandleOrderStatus Status;
        }
        readonly List<Order> _orders = new List<Order>();
        int _nextId;

        public int Issue(string type, int reward)
        {
            if (string.IsNullOrWhiteSpace(type) || reward <= 0)
                throw new ArgumentException("An order requires a type and positive reward.");
            // Ids start at 1 and only grow, so 0 never names an order, which is why TryFulfill
            // reports 0 on failure; Clear does not reset the counter, so ids are not reused.
            int id = ++_nextId;
            _orders.Add(new Order { Id = id, Type = type, Reward = reward });
            return id;
        }
        /// <summary>
        /// Relies on the enum's numeric order: every status whose value lies from Opened to Stamped
        /// inclusive counts as an open document.
        /// </summary>
        public int OpenDocuments => _orders.FindAll(item => item.Status >= CandleOrderStatus.Opened && item.Status <= CandleOrderStatus.Stamped).Count;
        public bool TryGetStatus(int id, out CandleOrderStatus status)
        {
            Order order = _orders.Find(item => item.Id == id);
            // An unknown id still reports Issued, so callers must check the return value before
            // trusting the status.
            status = order?.Status ?? CandleOrderStatus.Issued;
            return order != null;
        }
        public bool Read(int id, int capacity = 3)
        {
            Order order = _orders.Find(item => item.Id == id);
            // With the default capacity of 3 and three orders already counted by OpenDocuments, a
            // fourth Read returns false and that order stays Issued.
            if (order == null || order.Status != CandleOrderStatus.Issued
                || OpenDocuments >= capacity)
                return false;
            order.Status = CandleOrderStatus.Opened;
            return true;
        }
        public bool TryFulfill(string type, out int id)
        {
            id = 0;
            // List.Find returns the earliest match, so when several opened orders share a type,
            // the oldest issued one is fulfilled first.
            Order order = _orders.Find(item => item.Status == CandleOrderStatus.Opened && item.Type == type);
            if (order == null)
                return false;
            order.Status = CandleOrderStatus.Fulfilled;
            id = order.Id;
            return true;
        }
        public bool TryStamp(int id)
        {
            return Change(id, CandleOrderStatus.Fulfilled, CandleOrderStatus.Stamped);
        }
        public bool CancelIssued(int id)
        {
            Order order = _orders.Find(item => item.Id == id && item.Status == CandleOrderStatus.Issued);
            return order != null && _orders.Remove(order);
        }
        public bool TryBeginDispatch(int id)
        {
            return Change(id, CandleOrderStatus.Stamped, CandleOrderStatus.Dispatching);
        }

        public bool CancelDispatch(int id)
        {
            return Change(id, CandleOrderStatus.Dispatching, CandleOrderStatus.Stamped);
        }

        public bool TryFinishDispatch(int id, Func<int, bool> credit, out int reward)
        {
            reward = 0;
            Order order = _orders.Find(item => item.Id == id);
            // The credit callback runs only for a Dispatching order; if it returns false, the
            // order stays Dispatching and reward stays 0, so a retry is possible.
            if (order == null || order.Status != CandleOrderStatus.Dispatching
                || !credit(order.Reward))
                return false;
            order.Status = CandleOrderStatus.Sent;
            reward = order.Reward;
            return true;
        }

        /// <summary>
        /// Shared guard for the simple transitions: the order moves only if it exists and is
        /// exactly in the from status.
        /// </summary>
        private bool Change(int id, CandleOrderStatus from, CandleOrderStatus to)
        {
            Order order = _orders.Find(item => item.Id == id);
            if (order == null || order.Status != from)
                return false;
            order.Status = to;
            return true;
        }

        public void Clear() { _orders.Clear(); }
    }
}
