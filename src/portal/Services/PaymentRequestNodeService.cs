/*
 * Specializes the generic node service for payment request nodes, their read, create and update
 * DTOs, and their workflow type; this class adds only a constructor.
 */
using AutoMapper;
using portal.Db;
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public class PaymentRequestNodeService : 
    BaseNodeService<PaymentRequestNode, PaymentRequestNodeDTO, PaymentRequestNodeCreateDTO, PaymentRequestNodeUpdateDTO, PaymentRequestWorkflow>, 
    IPaymentRequestNodeService
{
    /// <summary>
    /// The context, mapper and logger go straight to the base constructor, and nothing is stored
    /// here.
    /// </summary>
    public PaymentRequestNodeService(
        ApplicationDbContext context, 
        IMapper mapper, 
        ILogger<PaymentRequestNodeService> logger
        ) : base(context, mapper, logger)
    {
    }
}
