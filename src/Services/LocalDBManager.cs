/*
 * Keeps an on-device SQLite copy of eleven entity types and synchronizes it with an Azure Mobile
 * Apps backend, all through one shared MobileServiceClient and its sync context. One instance,
 * created when the type is first used, builds the store, registers every table and keeps one sync
 * table handle per type, and the other methods work through those handles. Most entities follow
 * the same cycle: a Save method queues a local insert or update, a Sync method pushes every queued
 * change and then pulls that entity's server rows, and a Get method can sync before reading the
 * whole local table. When a push fails, an update that has a server copy takes that copy, and
 * every other rejected change is discarded. PurgeDataAsync clears the local tables and rebuilds
 * the client.
 */
using WelvaNia.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;

namespace WelvaNia.Services
{
    /// <summary>
    /// The private constructor means DefaultManager is the only way to get an instance, so every
    /// caller shares one client, one SQLite file and one set of table handles.
    /// </summary>
    public class LocalDbManager
    {
        /// <summary>
        /// Owns the SyncContext that every table handle below belongs to. PurgeDataAsync disposes
        /// it and replaces it, so a reference taken from CurrentClient before a purge points to the
        /// disposed client afterwards.
        /// </summary>
        MobileServiceClient client;

        /// <summary>
        /// Each handle reads and writes its local SQLite table, and changes made through it wait in
        /// the shared sync context until a push sends them. InitMobileService reassigns all of
        /// these fields each time it runs.
        /// </summary>
        IMobileServiceSyncTable<MfrPromoterAttendance> attendanceTable;
        IMobileServiceSyncTable<MfrConsumerDetail> consumerDetailTable;
        IMobileServiceSyncTable<MfrConsumerPurchaseDetail> consumerPurchaseDetailTable; 
        IMobileServiceSyncTable<MfrConsumerPurchase> consumerPurchaseTable;
        IMobileServiceSyncTable<MfrConsumerLead> consumerLeadTable;
        /// <summary>
        /// This table, AppDetail, Catalogue_Category and Notification_Msg are pulled without a
        /// promoter filter. The other tables are pulled only for the current promoter.
        /// </summary>
        IMobileServiceSyncTable<Item_EBS> item_ebsTable;
        IMobileServiceSyncTable<Mfr_No_Sale> noSaleTable;
        IMobileServiceSyncTable<Feedback> feedbackTable;
        IMobileServiceSyncTable<AppDetail> appDetailTable;
        IMobileServiceSyncTable<Catalogue_Category> catalogue_CategoryTable;
        IMobileServiceSyncTable<Notification_Msg> notificationTable;

        /// <summary>
        /// File name handed to MobileServiceSQLiteStore. The client that PurgeDataAsync rebuilds
        /// opens the same file name again.
        /// </summary>
        const string offlineDbPath = @"SaarthiLocalStore.db";
        /// <summary>
        /// Created by the static initializer, so App.AzureMobileAppUrl must already hold the
        /// backend address when DefaultManager is first read.
        /// </summary>
        static LocalDbManager defaultInstance = new LocalDbManager();
        private LocalDbManager()
        {
            InitMobileService();
        }

        /// <summary>
        /// Every DefineTable call must come before the sync context is initialized, because the
        /// store creates its tables from those definitions. A new entity type therefore needs a
        /// DefineTable line, a GetSyncTable line and a field.
        /// </summary>
        private void InitMobileService()
        {
            client = new MobileServiceClient(App.AzureMobileAppUrl);
            var store = new MobileServiceSQLiteStore(offlineDbPath);
            store.DefineTable<MfrPromoterAttendance>();
            store.DefineTable<MfrConsumerDetail>();
            store.DefineTable<MfrConsumerPurchase>();
            store.DefineTable<MfrConsumerPurchaseDetail>();
            store.DefineTable<MfrConsumerLead>();
            store.DefineTable<Item_EBS>();
            store.DefineTable<Mfr_No_Sale>();
            store.DefineTable<Feedback>();
            store.DefineTable<AppDetail>();
            store.DefineTable<Catalogue_Category>();
            store.DefineTable<Notification_Msg>();
            // MobileServiceSyncHandler is the library's default handler. With it, a rejected push
            // reaches the Sync methods below as a MobileServicePushFailedException.
            client.SyncContext.InitializeAsync(store, new MobileServiceSyncHandler());
            // The handles are fetched after the store is registered. Reassigning them on each run
            // keeps them tied to the current client after a purge has replaced it.
            attendanceTable = client.GetSyncTable<MfrPromoterAttendance>();
            consumerDetailTable = client.GetSyncTable<MfrConsumerDetail>();
            consumerPurchaseTable = client.GetSyncTable<MfrConsumerPurchase>();
            consumerPurchaseDetailTable = client.GetSyncTable<MfrConsumerPurchaseDetail>();
            consumerLeadTable = client.GetSyncTable<MfrConsumerLead>();
            item_ebsTable = client.GetSyncTable <Item_EBS>();
            noSaleTable = client.GetSyncTable<Mfr_No_Sale>();
            feedbackTable = client.GetSyncTable<Feedback>();
            appDetailTable = client.GetSyncTable<AppDetail>();
            catalogue_CategoryTable = client.GetSyncTable<Catalogue_Category>();
            notificationTable = client.GetSyncTable<Notification_Msg>();
        }

        /// <summary>
        /// The only way in from outside: it always returns the single instance built by the static
        /// initializer.
        /// </summary>
        public static LocalDbManager DefaultManager
        {
            get { return defaultInstance; }
            private set { defaultInstance = value; }
        }

        /// <summary>
        /// Returns whichever client is current. After PurgeDataAsync this is a different object
        /// than before.
        /// </summary>
        public MobileServiceClient CurrentClient
        {
            get { return client; }
        }

        /// <summary>
        /// Each purge uses the same query ID that its entity's pull uses, so the incremental sync
        /// position for that query is reset and the next pull fetches every row again. For example,
        /// with Promoter_ID 42 the lead table is purged under "AllMfrConsumerLead42". Passing true
        /// as the force flag also drops the pending local operations on each table, so changes that
        /// were never pushed are lost. App.User_Model must be non-null here. The notification table
        /// is not purged here; SyncNotification clears it on each call.
        /// </summary>
        public async Task PurgeDataAsync()
        {
            await this.attendanceTable.PurgeAsync("AllMfrPromoterAttendance" + App.User_Model.Promoter_ID, this.attendanceTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.consumerDetailTable.PurgeAsync("AllMfrConsumerDetail" + App.User_Model.Promoter_ID, this.consumerDetailTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.consumerPurchaseTable.PurgeAsync("AllMfrConsumerPurchase" + App.User_Model.Promoter_ID, this.consumerPurchaseTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.consumerPurchaseDetailTable.PurgeAsync("AllMfrConsumerPurchaseDetail" + App.User_Model.Promoter_ID, this.consumerPurchaseDetailTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.consumerLeadTable.PurgeAsync("AllMfrConsumerLead" + App.User_Model.Promoter_ID, this.consumerLeadTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.item_ebsTable.PurgeAsync("AllItem_EBS", this.item_ebsTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.noSaleTable.PurgeAsync("AllMfr_No_Sale" + App.User_Model.Promoter_ID, this.noSaleTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.feedbackTable.PurgeAsync("AllFeedback" + App.User_Model.Promoter_ID, this.feedbackTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.appDetailTable.PurgeAsync("AllAppDetail", this.appDetailTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            await this.catalogue_CategoryTable.PurgeAsync("AllCatalogue_Category", this.catalogue_CategoryTable.CreateQuery(), true, System.Threading.CancellationToken.None);
            // Disposing the client and then running InitMobileService builds a new client and
            // store and rebinds all eleven handle fields. Handles obtained before the purge must
            // not be reused.
            client.Dispose();
            InitMobileService();
        }
        #region Attendance

        /// <summary>
        /// When syncItems is true, SyncAsync runs first. If it throws, the catches below turn that
        /// into a null result instead of returning local rows. Without a sync, the method returns
        /// every row in the local attendance table.
        /// </summary>
        public async Task<ObservableCollection<MfrPromoterAttendance>> GetAttendancesAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncAsync();
                }
                IEnumerable<MfrPromoterAttendance> items = await attendanceTable.ToEnumerableAsync();

                return new ObservableCollection<MfrPromoterAttendance>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            // Reached only after an exception was swallowed above, so callers get null rather than
            // an empty collection and must check for it.
            return null;
        
        }

        /// <summary>
        /// Writes only to the local store and queues the operation, and nothing reaches the server
        /// until a Sync method pushes. A null ID selects an insert and any other value selects an
        /// update. Any exception returns false instead of being rethrown.
        /// </summary>
        public async Task<bool> SaveAttendanceAsync(MfrPromoterAttendance item)
        {
            try
            {
                 if (item.ID == null)
                    {
                        await attendanceTable.InsertAsync(item);
                        return true;
                    }
                    else
                    {
                        await attendanceTable.UpdateAsync(item);
                        return true;
                    };
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other Sync methods, this one returns no success flag. It catches only
        /// MobileServicePushFailedException, so a failed pull or any other error propagates to the
        /// caller, and through GetAttendancesAsync becomes a null result.
        /// </summary>
        public async Task SyncAsync()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            try
            {
                // SyncContext.PushAsync covers the whole context, so it sends pending changes from
                // every table, not only attendance. If it throws, control jumps to the catch and
                // the pull on the next line never runs.
                await this.client.SyncContext.PushAsync();
                // Only rows whose Promoter_Id equals the current user's are pulled. The query ID
                // carries the promoter ID, so each promoter keeps its own incremental sync
                // position in the store.
                await this.attendanceTable.PullAsync("AllMfrPromoterAttendance" + App.User_Model.Promoter_ID, this.attendanceTable.Where(x => x.Promoter_Id == App.User_Model.Promoter_ID));
            }
            catch (MobileServicePushFailedException exc)
            {
                // If PushResult is null there is no error list, so nothing is resolved and the
                // method ends without having pulled.
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    // Worked case: the server rejects a queued update and sends back its own
                    // version in Result, so the local row is replaced with that version and the
                    // queued update is removed. A rejected insert or delete, or an update with no
                    // server copy, is cancelled, and the local item is removed from the store.
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
            }
        }
        #endregion

        #region ConsumerDetail

        /// <summary>
        /// The bool returned by SyncConsumerDetailAsync is ignored. After a handled push failure
        /// the method still returns the local rows, and it returns null only when something throws.
        /// </summary>
        public async Task<ObservableCollection<MfrConsumerDetail>> GetConsumerAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncConsumerDetailAsync();
                }
                IEnumerable<MfrConsumerDetail> items = await consumerDetailTable.ToEnumerableAsync();

                return new ObservableCollection<MfrConsumerDetail>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// ConsumerId decides between insert and update. Null means a new record. Any exception
        /// yields false.
        /// </summary>
        public async Task<bool> SaveConsumerDetailAsync(MfrConsumerDetail item)
        {
            try
            {
                if (item.ConsumerId == null)
                {
                    await consumerDetailTable.InsertAsync(item);
                    return true;
                }
                else
                {
                    await consumerDetailTable.UpdateAsync(item);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when both the push and the filtered pull complete. After a push
        /// failure it returns false, whether or not an error list came back. An exception thrown by
        /// the pull, such as a connection failure, propagates instead of producing false.
        /// </summary>
        public async Task<bool> SyncConsumerDetailAsync()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                // The query ID is the table name plus the promoter ID, so switching users starts a
                // separate incremental pull and does not resume the previous user's.
                await this.consumerDetailTable.PullAsync("AllMfrConsumerDetail" + App.User_Model.Promoter_ID, this.consumerDetailTable.Where(x => x.Promoter_Id == App.User_Model.Promoter_ID));
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                // Stays false even when every error was resolved, because the push failed and the
                // pull above never ran.
                result = false;
            }
            return result;
        }
        #endregion

        #region ConsumerPurchase

        /// <summary>
        /// Same flow as the other Get methods. The sync outcome is not checked, so only an
        /// exception makes the result null.
        /// </summary>
        public async Task<ObservableCollection<MfrConsumerPurchase>> GetConsumerPurchaseAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncConsumerPurchaseAsync();
                }
                IEnumerable<MfrConsumerPurchase> items = await consumerPurchaseTable.ToEnumerableAsync();

                return new ObservableCollection<MfrConsumerPurchase>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        public async Task<bool> SaveConsumerPurchaseAsync(MfrConsumerPurchase item)
        {
            try
            {
                // ConsumerPurchaseId selects insert when null and update otherwise. The change
                // stays local until the next push.
                if (item.ConsumerPurchaseId == null)
                {
                    await consumerPurchaseTable.InsertAsync(item);
                    return true;
                }
                else
                {
                    await consumerPurchaseTable.UpdateAsync(item);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Pushes all pending changes in the context, then pulls this promoter's purchase rows. It
        /// returns true only if both steps complete.
        /// </summary>
        public async Task<bool> SyncConsumerPurchaseAsync()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                await this.consumerPurchaseTable.PullAsync("AllMfrConsumerPurchase" + App.User_Model.Promoter_ID, this.consumerPurchaseTable.Where(x => x.Promoter_Id == App.User_Model.Promoter_ID));
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }
            return result;
        }
        #endregion

        #region ConsumerPurchaseDetail

        /// <summary>
        /// When syncItems is true it syncs first, then returns the whole local detail table. Any
        /// exception gives null.
        /// </summary>
        public async Task<ObservableCollection<MfrConsumerPurchaseDetail>> GetConsumerPurchaseDetailAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncConsumerPurchaseDetailAsync();
                }
                IEnumerable<MfrConsumerPurchaseDetail> items = await consumerPurchaseDetailTable.ToEnumerableAsync();

                return new ObservableCollection<MfrConsumerPurchaseDetail>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        public async Task<bool> SaveConsumerPurchaseDetailAsync(MfrConsumerPurchaseDetail item)
        {
            try
            {
                // ConsumerPurchaseDetailId null means insert. Every exception is turned into
                // false.
                if (item.ConsumerPurchaseDetailId == null)
                {
                    await consumerPurchaseDetailTable.InsertAsync(item);
                    return true;
                }
                else
                {
                    await consumerPurchaseDetailTable.UpdateAsync(item);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<bool> SyncConsumerPurchaseDetailAsync()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                // The pull is filtered by Promoter_Id, and the detail rows have their own query
                // ID, separate from the purchase table's.
                await this.consumerPurchaseDetailTable.PullAsync("AllMfrConsumerPurchaseDetail" + App.User_Model.Promoter_ID, this.consumerPurchaseDetailTable.Where(x => x.Promoter_Id == App.User_Model.Promoter_ID));
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }
            return result;
        }
        #endregion

        #region ConsumerLead

        /// <summary>
        /// Returns all local lead rows, optionally after syncing. The sync's bool result is
        /// discarded.
        /// </summary>
        public async Task<ObservableCollection<MfrConsumerLead>> GetConsumerLeadAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncConsumerLeadAsync();
                }
                IEnumerable<MfrConsumerLead> items = await consumerLeadTable.ToEnumerableAsync();

                return new ObservableCollection<MfrConsumerLead>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        public async Task<bool> SaveConsumerLeadAsync(MfrConsumerLead item)
        {
            try
            {
                // ConsumerLeadId null means insert, otherwise update. Both only queue work for the
                // next push.
                if (item.ConsumerLeadId == null)
                {
                    await consumerLeadTable.InsertAsync(item);
                    return true;
                }
                else
                {
                    await consumerLeadTable.UpdateAsync(item);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same push-then-pull cycle as the other promoter-scoped Sync methods, applied to the lead
        /// table.
        /// </summary>
        public async Task<bool> SyncConsumerLeadAsync()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                await this.consumerLeadTable.PullAsync("AllMfrConsumerLead" + App.User_Model.Promoter_ID, this.consumerLeadTable.Where(x => x.Promoter_Id == App.User_Model.Promoter_ID));
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }
            return result;
        }
        #endregion
        
        #region ItemEBS

        /// <summary>
        /// Reads the whole local Item_EBS table. Because the pull is unfiltered, this can hold
        /// every item row on the server.
        /// </summary>
        public async Task<ObservableCollection<Item_EBS>> GetItemEBSAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncItemEBSAsync();
                }
                IEnumerable<Item_EBS> items = await item_ebsTable.ToEnumerableAsync();

                return new ObservableCollection<Item_EBS>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;

        }

        public async Task<bool> SaveItemEBSAsync(Item_EBS item)
        {
            try
            {
                // ID null means insert. The queued change goes out with the next push from any
                // Sync method, since pushes cover every table.
                if (item.ID == null)
                {
                    await item_ebsTable.InsertAsync(item);
                    return true;
                }
                else
                {
                    await item_ebsTable.UpdateAsync(item);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<bool> SyncItemEBSAsync()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                // CreateQuery with no filter pulls every server row. The fixed query ID means all
                // promoters on this device share one incremental position for this table.
                await this.item_ebsTable.PullAsync("AllItem_EBS", this.item_ebsTable.CreateQuery());
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }
            return result;
        }
        #endregion

        #region NoSale

        /// <summary>
        /// Returns all local no-sale rows, optionally after syncing. Only an exception leads to
        /// null.
        /// </summary>
        public async Task<ObservableCollection<Mfr_No_Sale>> GetNoSaleAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncNoSaleAsync();
                }
                IEnumerable<Mfr_No_Sale> items = await noSaleTable.ToEnumerableAsync();

                return new ObservableCollection<Mfr_No_Sale>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;

        }

        public async Task<bool> SaveNoSaleAsync(Mfr_No_Sale item)
        {
            try
            {
                // ID null selects insert, otherwise update. Failure is reported only as false.
                if (item.ID == null)
                {
                    await noSaleTable.InsertAsync(item);
                    return true;
                }
                else
                {
                    await noSaleTable.UpdateAsync(item);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<bool> SyncNoSaleAsync()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                // Pulls only the current promoter's no-sale rows, under a per-promoter query ID.
                await this.noSaleTable.PullAsync("AllMfr_No_Sale" + App.User_Model.Promoter_ID, this.noSaleTable.Where(x => x.Promoter_Id == App.User_Model.Promoter_ID));
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }
            return result;
        }
        #endregion

        #region Feedback

        /// <summary>
        /// Unlike the other Get methods, this returns rows only after a fully successful sync. With
        /// the default syncItems of false, result stays false and the method returns null without
        /// reading the table. A push failure also returns null.
        /// </summary>
        public async Task<ObservableCollection<Feedback>> GetFeedbackAsync(bool syncItems = false)
        {
            try
            {
                bool result = false;
                if (syncItems)
                {
                    result = await this.SyncFeedback();
                }

                if (result)
                    return new ObservableCollection<Feedback>(await this.feedbackTable.ToEnumerableAsync());
                else
                    return null;
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;

        }

        /// <summary>
        /// ID null means insert, otherwise update. The row is pushed later by whichever Sync method
        /// runs next.
        /// </summary>
        public async Task<bool> SaveFeedback(Feedback item)
        {
            try
            {
                if (item.ID == null)
                {
                    await feedbackTable.InsertAsync(item);
                    return true;
                }
                else
                {
                    await feedbackTable.UpdateAsync(item);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the push and the promoter-filtered pull both complete.
        /// GetFeedbackAsync depends on that value to decide whether to return any rows.
        /// </summary>
        public async Task<bool> SyncFeedback()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                await this.feedbackTable.PullAsync("AllFeedback" + App.User_Model.Promoter_ID, this.feedbackTable.Where(x => x.Promoter_Id == App.User_Model.Promoter_ID));
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }

            return result;
        }
        #endregion

        #region AppDetail

        /// <summary>
        /// Returns the library's enumerable directly rather than an ObservableCollection. Within
        /// this class the table is filled only by SyncAppDetail.
        /// </summary>
        public async Task<IEnumerable<AppDetail>> GetAppDetailAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncAppDetail();
                }
                return await this.appDetailTable.ToEnumerableAsync();
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;

        }

        public async Task<bool> SyncAppDetail()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                // An unfiltered pull under a fixed query ID, so every promoter gets the same app
                // detail rows.
                await this.appDetailTable.PullAsync("AllAppDetail", this.appDetailTable.CreateQuery());
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }

            return result;
        }
        #endregion
  
        #region Catalogue_Category

        /// <summary>
        /// Optionally syncs, then returns every local category row. An exception gives null.
        /// </summary>
        public async Task<ObservableCollection<Catalogue_Category>> GetCatalogueCategoryAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncCatalogueCategory();
                }
                IEnumerable<Catalogue_Category> items = await catalogue_CategoryTable.ToEnumerableAsync();

                return new ObservableCollection<Catalogue_Category>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;

        }

        public async Task<bool> SyncCatalogueCategory()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                await this.client.SyncContext.PushAsync();
                // Every category row is pulled, with one shared query ID.
                await this.catalogue_CategoryTable.PullAsync("AllCatalogue_Category", this.catalogue_CategoryTable.CreateQuery());
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }
            return result;
        }
        #endregion

        #region Notifications
        /// <summary>
        /// With syncItems true, the local notification table is emptied and refilled from the
        /// server before it is read. Without it, the method returns whatever the last sync left.
        /// </summary>
        public async Task<ObservableCollection<Notification_Msg>> GetNotificationAsync(bool syncItems = false)
        {
            try
            {
                if (syncItems)
                {
                    await this.SyncNotification();
                }
                IEnumerable<Notification_Msg> items = await notificationTable.ToEnumerableAsync();

                return new ObservableCollection<Notification_Msg>(items);
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Does not push first, unlike the other Sync methods. It clears this table and then pulls
        /// every server row, so the local notifications always mirror the server after a successful
        /// call. Exceptions other than MobileServicePushFailedException propagate.
        /// </summary>
        public async Task<bool> SyncNotification()
        {
            IReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            bool result = false;
            try
            {
                // Passing true as the force flag removes the rows, any pending local operations
                // and the incremental position of "AllNotification_Msg". The pull that follows
                // therefore fetches every row, not just the ones changed since the last pull.
                await this.notificationTable.PurgeAsync("AllNotification_Msg", this.notificationTable.CreateQuery(), true, System.Threading.CancellationToken.None);
                await this.notificationTable.PullAsync("AllNotification_Msg", this.notificationTable.CreateQuery());
                result = true;
            }
            catch (MobileServicePushFailedException exc)
            {
                if (exc.PushResult != null)
                {
                    syncErrors = exc.PushResult.Errors;
                    result = false;
                }
            }
            if (syncErrors != null)
            {
                // Resolve Errors
                foreach (var error in syncErrors)
                {
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // Update failed, revert to server's copy.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        // Discard local change.
                        await error.CancelAndDiscardItemAsync();
                    }
                }
                result = false;
            }
            // True when the purge and the pull both finished.
            return result;
        }
        #endregion

    }
}
