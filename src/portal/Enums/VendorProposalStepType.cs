/*
 * Vendor proposal steps in declared order, Procurement (0) to Completed (6).
 */
namespace portal.Enums {
	public enum VendorProposalStepType {
		Procurement,
		HeadOfProjectDivision,
		SaleDepartment,
		AccountantDepartment,
		DeputyGeneralDirector,
		GeneralDirector,
		Completed,
	}
}
