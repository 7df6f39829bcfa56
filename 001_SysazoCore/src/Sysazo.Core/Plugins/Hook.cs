namespace Sysazo.Core.Plugins
{
    /// <summary>
    /// The points where the services call plugins. A plugin handles a hook with a public method
    /// of the same name taking the arguments the service passes.
    /// </summary>
    public enum Hook
    {
        OnBlobInserted,
        OnCommentInsert,
        OnCommentInserted,
        OnCommentRemove,
        OnCommentRemoved,
        OnCommentUpdate,
        OnCommentUpdated,
        OnContentCopy,
        OnContentCopied,
        OnContentDelete,
        OnContentDeleted,
        OnContentInsert,
        OnContentInserted,
        OnContentLock,
        OnContentLocked,
        OnContentMove,
        OnContentMoved,
        OnContentPublish,
        OnContentPublished,
        OnContentRemove,
        OnContentRemoved,
        OnContentRestore,
        OnContentRestored,
        OnContentRevert,
        OnContentReverted,
        OnContentSearch,
        OnContentSearched,
        OnContentUnlock,
        OnContentUnlocked,
        OnContentUpdate,
        OnContentUpdated,
        OnGetTopTags,
        OnUserAuthenticate,
        OnUserAuthenticated,
        OnUserDelete,
        OnUserDeleted,
        OnUserInsert,
        OnUserInserted,
        OnUserUpdate,
        OnUserUpdated
    }
}
