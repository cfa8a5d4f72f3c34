/*
 * Role of a user account; User keeps it as a string, not this enum.
 */
namespace Database.Model
{
    public enum RoleType
    {
        ADMIN,
        USER
    }
}
