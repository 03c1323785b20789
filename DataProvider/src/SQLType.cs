/*
 * Names each statement kind an operation can run, including counting and locking.
 */
using BFLogFactory;
using Exceptions;
using Oracle.ManagedDataAccess.Client;

namespace DataProvider {
    public enum SQLType {
        INSERT,
        DELETE,
        UPDATE,
        SELECT,
        SELECT_TO_LIST,
        COUNT,
        LOCK
    }
}
