/*
 * Declares an empty Droid class with no members or behavior.
 */
namespace GroupDiscount {
    class Droid {
    }
}
