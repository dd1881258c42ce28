/*
 * Helpers for the two roles in a hot-standby pair: main controller and reserve controller.
 */
using System.Security.Policy;

namespace Melnoro.IKPBasis.KP
{
    public static class HotReserveTypeExtensions
    {
        /// <summary>
        /// Get other type of KiTs
        /// </summary>
        /// <example>
        /// Reserve => MainController
        /// </example>
        public static KP_HotReserveType OtherType(this KP_HotReserveType type)
        {
            // Only Reserve maps to MainController; every other value, including any non-role
            // member, maps to Reserve.
            return type == KP_HotReserveType.Reserve 
                ? KP_HotReserveType.MainController 
                : KP_HotReserveType.Reserve;
        }
        
        public static bool IsMainController(this KP_HotReserveType type) { return type == KP_HotReserveType.MainController; }
        
        public static bool IsReserveController(this KP_HotReserveType type) { return type == KP_HotReserveType.Reserve; }
        
        /// <summary>
        /// Reserve becomes SecondDevice and every other value becomes FirstDevice.
        /// </summary>
        public static KitNumber ToKitNumber(this KP_HotReserveType type) { return IsReserveController(type) ? KitNumber.SecondDevice : KitNumber.FirstDevice; }
    }
}
