/*
 * Declares from the node side the same cascading relationship the workflow configuration declares,
 * so deleting a workflow deletes its nodes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Persistence.Configurations;

public class ReimbursementRequestWorkflowNodeConfiguration : IEntityTypeConfiguration<ReimbursementRequestWorkflowNode>
{
    public void Configure(EntityTypeBuilder<ReimbursementRequestWorkflowNode> builder)
    {
        builder.ToTable("ReimbursementRequestWorkflowNodes");

        builder.HasOne(x => x.Workflow)
            .WithMany(w => w.Nodes)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
