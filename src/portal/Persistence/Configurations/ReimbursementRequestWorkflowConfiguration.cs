/*
 * Maps the one-to-one workflow of a reimbursement request, with ReimbursementRequestId on the
 * workflow table and deletion of a request that has a workflow restricted. Nodes are deleted with
 * their workflow, and their foreign key is left for EF to infer by convention.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Persistence.Configurations;

public class ReimbursementRequestWorkflowConfiguration : IEntityTypeConfiguration<ReimbursementRequestWorkflow>
{
    public void Configure(EntityTypeBuilder<ReimbursementRequestWorkflow> builder)
    {
        builder.ToTable("ReimbursementRequestWorkflows");

        builder.Property(x => x.Content)
            .HasMaxLength(500);
        builder.Property(x => x.ProjectOrWorkItem)
            .HasMaxLength(300);
        builder.Property(x => x.RequestedAmount)
            .HasColumnType("decimal(18,2)");

        builder.HasOne(x => x.ReimbursementRequest)
            .WithOne(r => r.ReimbursementRequestWorkflow)
            .HasForeignKey<ReimbursementRequestWorkflow>(x => x.ReimbursementRequestId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasMany(x => x.Nodes)
            .WithOne(n => n.Workflow)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
