/*
 * Maps ReimbursementRequest to its table with length limits on text columns, two-decimal money
 * columns, and its relationships. Links to Employee, AdvanceRequest and AdvanceSettlement are
 * one-way foreign keys with Restrict, so a referenced row cannot be deleted while a request points
 * at it. Lines are deleted together with their request.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Persistence.Configurations;

public class ReimbursementRequestConfiguration : IEntityTypeConfiguration<ReimbursementRequest>
{
    public void Configure(EntityTypeBuilder<ReimbursementRequest> builder)
    {
        builder.ToTable("ReimbursementRequests");

        // These lengths size the database columns. EF does not check them before saving, so a
        // longer value fails at the database.
        builder.Property(x => x.Code)
            .HasMaxLength(50);

        builder.Property(x => x.DepartmentName)
            .HasMaxLength(200);
        builder.Property(x => x.PositionName)
            .HasMaxLength(200);
        builder.Property(x => x.Content)
            .HasMaxLength(500);
        builder.Property(x => x.ProjectOrWorkItem)
            .HasMaxLength(300);
        builder.Property(x => x.RequestedAmountInWords)
            .HasMaxLength(300);
        builder.Property(x => x.VoucherNumber)
            .HasMaxLength(100);
        builder.Property(x => x.SettlementDecisionNumber)
            .HasMaxLength(100);
        builder.Property(x => x.PayToUnit)
            .HasMaxLength(200);
        builder.Property(x => x.TreasuryName)
            .HasMaxLength(200);
        builder.Property(x => x.FundingSource)
            .HasMaxLength(150);
        builder.Property(x => x.Notes)
            .HasMaxLength(500);

        // Money columns keep two fractional digits, so extra digits are lost when saved.
        builder.Property(x => x.AdvancedAmount)
            .HasColumnType("decimal(18,2)");
        builder.Property(x => x.RequestedAmount)
            .HasColumnType("decimal(18,2)");

        // WithMany with no argument keeps Employee without a requests collection. Restrict makes
        // deleting an employee who has requests fail.
        builder.HasOne(x => x.Employee)
            .WithMany()  // Employee doesn't have navigation to requests
            .HasForeignKey(x => x.EmployeeId)
            .OnDelete(DeleteBehavior.Restrict);

        // Same one-way Restrict pattern as the Employee link.
        builder.HasOne(x => x.AdvanceRequest)
            .WithMany()  // AdvanceRequest doesn't have navigation
            .HasForeignKey(x => x.AdvanceRequestId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne(x => x.AdvanceSettlement)
            .WithMany()  // AdvanceSettlement doesn't have navigation
            .HasForeignKey(x => x.AdvanceSettlementId)
            .OnDelete(DeleteBehavior.Restrict);

        // The workflow is the dependent and holds the key, as ReimbursementRequestWorkflowConfiguration declares.
        builder.HasOne(x => x.ReimbursementRequestWorkflow)
            .WithOne(w => w.ReimbursementRequest)
            .HasForeignKey<ReimbursementRequestWorkflow>(w => w.ReimbursementRequestId)
            .OnDelete(DeleteBehavior.Restrict);

        // Deleting a request deletes its lines. The line configuration declares the same
        // relationship from the other side, and the two must agree.
        builder.HasMany(x => x.Lines)
            .WithOne(l => l.ReimbursementRequest)
            .HasForeignKey(l => l.ReimbursementRequestId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
