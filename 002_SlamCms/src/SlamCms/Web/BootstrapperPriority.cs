/*
 * Ranks bootstrappers by integer: Low 0, Normal 5, High 10, spaced apart.
 */
namespace SlamCms.Web {
	public enum BootstrapperPriority {
		Low = 0,
		Normal = 5,
		High = 10
	}
}
